using UnityEngine;
using Triggers;

/// <summary>
/// Turns an area effector on or off through the trigger action system, and with it the normal
/// gravity of bodies inside the zone.
/// </summary>
public class GravController : AbstractAction
{
    private AreaEffector2D effectsProp;
    private float initialForce;
    public float forceAfterAction;
    public float initialAngle;
    public float angleAfterAction;
    private SpriteRenderer _renderer;
    private Animator _anim;
 
 
    // Start is called before the first frame update
    void Start()
    {
        initialAngle = transform.rotation.eulerAngles.z;
        effectsProp = GetComponent<AreaEffector2D>();
        initialForce = effectsProp.forceMagnitude;
 
        _anim = GetComponent<Animator>();
 
        // Animation speed tracks force; a force of 85 plays at normal speed, 170 at double speed,
        // and 0 freezes the animation.
        _anim.speed = initialForce / 85f;

        // The effector pushes along the object's own rotation, so a sprite rotated 90 degrees
        // pushes straight up.
        effectsProp.forceAngle = transform.rotation.eulerAngles.z;
    }
 
    // Update is called once per frame
    void Update()
    {
        _anim.speed = (effectsProp.forceMagnitude / 85f);
    }
 
    // turn off gravity
    void OnTriggerEnter2D(Collider2D other)
    {
        // A zone with no force leaves gravity alone, so a body entering a switched-off field keeps
        // falling.
        if(effectsProp.forceMagnitude <= 0) return;
       Rigidbody2D OtherRB = other.GetComponent<Rigidbody2D>();
       if(OtherRB != null)
       {
           // Gravity is set to 0 rather than scaled, so any other gravityScale the body had is
           // lost and comes back as 1 on exit.
           OtherRB.gravityScale = 0;
       }

        if(OtherRB != null && OtherRB.CompareTag("Player")){
            // Assumes every body tagged Player also carries MainCharacterController; without it
            // this throws.
            OtherRB.GetComponent<MainCharacterController>().movementFactor = 0.3f;
        }
    }
 
    // turn on gravity
    void OnTriggerExit2D(Collider2D other)
    {
        // A body that entered while the force was off was left alone; one whose gravity the zone
        // turned off gets it back even if the force was switched off meanwhile.
        Rigidbody2D OtherRB = other.GetComponent<Rigidbody2D>();
        if(effectsProp.forceMagnitude <= 0 && (OtherRB == null || OtherRB.gravityScale != 0)) return;
        if(OtherRB != null)
        {
            OtherRB.gravityScale = 1;
        }

         if(OtherRB != null && OtherRB.CompareTag("Player")){
            OtherRB.GetComponent<MainCharacterController>().movementFactor = 1;
        }
    }

    public override bool DoAction(bool quick = false){
       effectsProp.forceMagnitude = forceAfterAction;
       effectsProp.forceAngle = angleAfterAction;
       // The sprite is hidden whenever the new force is zero or negative, so an inactive zone is
       // invisible.
       GetComponent<SpriteRenderer> ().enabled = (effectsProp.forceMagnitude <= 0) ? false : true;
       return true;
    }

    public override bool UndoAction(){
       effectsProp.forceMagnitude = initialForce;
       effectsProp.forceAngle = initialAngle;
       GetComponent<SpriteRenderer> ().enabled = (effectsProp.forceMagnitude <= 0) ? false : true;
       return true;
    }
}
