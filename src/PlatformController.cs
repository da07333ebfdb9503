/*
 * Moves a platform through a list of waypoint transforms and back, driven in FixedUpdate by a
 * signed index, and drags the player along while the player touches it. Index -1 stands for the
 * platform's starting position. Each arrival steps the index up or down, and leaving the range -1
 * to N-1 ends a run, after which InvertMovement is scheduled timeStuck seconds later to reverse
 * direction. A sound fades in while moving and out while stopped. Other components can freeze it
 * with enabledAndBlocked, reverse it mid-run with quitAndInvert or hold it with haltMovement.
 */
using UnityEngine;
using CustomLibrary;

public class PlatformController : MonoBehaviour
{
    public GameObject platformObject;
    public Transform[] positions;
    public float speed = 2f;

    public float timeStuck = 2f;

    public bool cyclic;
    /// <summary>
    /// Starts true so that the first InvertMovement flips it to forward travel.
    /// </summary>
    private bool invertedMov = true;
    [HideInInspector]
    public bool quitAndInvert;
    [HideInInspector]
    public bool haltMovement;
    [HideInInspector]
    public bool inMovement;
    [HideInInspector]
    public bool enabledAndBlocked;

    private AudioSource sound;

    private bool inversionEnabled = true;

    private Vector2 initialPosition;
    private int currentPositionIndex;
    /// <summary>
    /// Configured halt value. haltMovement is reset to it on every physics step, so a direct write
    /// to haltMovement lasts one step, while initMovementSettings changes both.
    /// </summary>
    private bool haltMovConf;

    private GameObject player;
    private CapsuleCollider2D playerCollider;
    private Collider2D platformBox;

    void Start()
    {
        sound = GetComponent<AudioSource>();
        haltMovConf = haltMovement;
        // For more than one waypoint, -N starts outside the moving range, so the platform waits
        // timeStuck seconds until InvertMovement clamps the index to 0; with one waypoint, -1 is
        // already in range.
        currentPositionIndex = -positions.Length;
        initialPosition = platformObject.transform.position;

        platformBox = platformObject.GetComponent<Collider2D>();
        player = Helpers.GetCharacter().gameObject;
        playerCollider = player.GetComponent<CapsuleCollider2D>();
    }

    public void initMovementSettings(bool haltMovement){
        this.haltMovement = haltMovement;
        haltMovConf = this.haltMovement;
    }
  
    void FixedUpdate()
     {
         if(enabledAndBlocked) return;

         if(positions.Length != 0)
         {   
            // With 3 waypoints, indexes -1, 0, 1 and 2 are moving, while -2 or 3 mean the run has
            // ended.
            inMovement = currentPositionIndex < positions.Length && currentPositionIndex >= -1;
            if (inMovement)
             {   if(sound) sound.volume = Mathf.Clamp01(sound.volume + 0.04f);
                 if(sound && !sound.isPlaying && sound.clip != null)
                 {
                      // The clip starts at a random offset.
                      sound.time = Random.value * sound.clip.length;
                      sound.Play();
                 }


                 // move towards the target
                 if(!cyclic) inversionEnabled = true;
                 Vector2 currentPosition = platformObject.transform.position;
                 Vector2 target;
                 if(quitAndInvert) 
                 {
                    invertedMov = !invertedMov;
                    // Steps one place in the new direction, so a platform heading forward to
                    // waypoint 2 turns back toward waypoint 1.
                    currentPositionIndex += invertedMov ? -1 : 1; 
                    target = currentPositionIndex > -1 ? (Vector2) positions[currentPositionIndex].position : initialPosition;
                    quitAndInvert = false;
                 }
                 else     
                    target = currentPositionIndex > -1 ? (Vector2) positions[currentPositionIndex].position : initialPosition;
                if(sound) platformObject.transform.position = Vector2.MoveTowards(currentPosition, target, speed * Time.deltaTime);

                 // Arrival is tested on the updated position with a 0.001 tolerance; the index
                 // steps down when travelling in reverse on a non-cyclic platform and up
                 // otherwise.
                 currentPosition = platformObject.transform.position;           
                
                 // Reduce distance
                 if (Vector3.Distance(currentPosition, target) < 0.001)
                     // Incrementa index, percorri tutti i punti, poi riparti da punto 1
                     currentPositionIndex += (invertedMov && !cyclic) ? -1 : 1;
             }
             else
             {   if(sound) sound.volume = Mathf.Clamp01(sound.volume - 0.1f);
                 if(sound && sound.volume <= 0) sound.Stop();
                 // goes back to the first position
                 if(inversionEnabled && !haltMovement)
                 {
                   
                   // Clearing inversionEnabled stops this from rescheduling on later steps; a
                   // non-cyclic platform sets it again only once it moves, so each stop schedules
                   // one reversal.
                   Invoke ("InvertMovement", timeStuck);
                   inversionEnabled = false;
                 }
                 else if(cyclic)
                 {
                    // A cyclic platform jumps back to the first waypoint and waits at index -N for
                    // InvertMovement to bring it back into range.
                    currentPositionIndex = -positions.Length;
                    platformObject.transform.position = positions[0].position;
                    Invoke ("InvertMovement", timeStuck);
                 }                 
             }

            if(haltMovConf != haltMovement) haltMovement = haltMovConf;
        }

        // The player is carried only while the platform heads for a real waypoint, not for the
        // starting position.
        if(platformBox != null && inMovement && currentPositionIndex >= 0 && currentPositionIndex < positions.Length){
            bool touching = false;
            if(platformBox.IsTouching(playerCollider)){
                touching = true;
            }
            if(touching){
                // Rotating the right vector toward the current target gives the carry direction.
                Quaternion rotation =  Quaternion.FromToRotation( Vector3.right, 
                    (Vector2) positions[currentPositionIndex].position - (Vector2) platformObject.transform.position);
                // The player is moved at the platform's speed towards its target while touching
                // it.
                player.transform.position += rotation * Vector3.right * (speed * Time.deltaTime); 
            }
        }
    }

    /// <summary>
    /// Clamping brings an index just past either end back to the nearest waypoint, so -2 becomes 0
    /// and N becomes N-1, and the next step moves again.
    /// </summary>
    private void InvertMovement(){
       invertedMov = !invertedMov;
       currentPositionIndex = Mathf.Clamp(currentPositionIndex, 0, positions.Length - 1);
    }

    private void OnDrawGizmos()
    {
        
    }
}
