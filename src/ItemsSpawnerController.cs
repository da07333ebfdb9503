/*
 * Spawns a single item at the spawner, optionally after a start offset and a respawn delay, and
 * pushes it along the spawner's facing direction. The item gets this spawner as its
 * PoolController, so it can call HandleSpawning again when it is used up. HandleActivation moves
 * the item to a given position and makes it a static body. HandleDeactivation cancels that
 * placement, makes it dynamic again and deals it a lethal crushing hit.
 */
using UnityEngine;
using System.Collections;
using Triggers;
using CustomLibrary;

public class ItemsSpawnerController : MonoBehaviour
{
    public float force;
    public GameObject itemToSpawn;
    public float reSpawnTime;
    public float spawnTimeOffset;
    public bool startSpawningDisabled;
    public RuneTracer runes;

    /// <summary>
    /// Hidden in the inspector; SphereRockController reads it when it dies to undo the socket's
    /// actions.
    /// </summary>
    [HideInInspector]    
    public SphereSocketTrigger trigger;

    [SerializeField] private Color deactivatedColor = new Color(1.0f, 0.909f, 0.212f);
    [SerializeField] private Color activatedColor = new Color(1.0f, 0.909f, 0.212f);

    private GameObject spawnedItem;
    private IGameItem itemController;
    private Rigidbody2D itemRb;

    public GameObject currentSpawnedItem{
        get {return spawnedItem;}
    }

    void Awake(){
        if(runes != null){
            runes.ChangeColor(deactivatedColor);
        }
    }

    void Start()
    {
        if (!startSpawningDisabled)
        {
            // A positive offset delays the first spawn; otherwise the spawn cycle starts at once.
            if(spawnTimeOffset > 0)
            {
                StartCoroutine(OffsetSpawn());
            }
            else
            {
                HandleSpawning();
            }
        }
    }
 
	public void HandleSpawning()
    {
       // With a positive respawn time every spawn waits that long, the first included, so an
       // offset of 1 and a respawn time of 3 put the first item out after 4 seconds.
       if (reSpawnTime > 0)
        {
            StartCoroutine(Respawn());
        }
        else
        {
           Spawn();
        } 
    }

    public void HandleActivation(Vector2 newPos, bool quickMode){
        if(runes != null){
            runes.ChangeColor(activatedColor);
        }

        IGameItem item = currentSpawnedItem.GetComponent<IGameItem>();
        if (item != null)
        {
           item.placeItemAtPositon(newPos, quickMode);
        }
        currentSpawnedItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        
    }

    public void HandleDeactivation(){
        if(runes != null){
            runes.ChangeColor(deactivatedColor);
        }

        ILifeform item = currentSpawnedItem.GetComponent<ILifeform>();

        currentSpawnedItem.GetComponent<IGameItem>().disablePlacement();

        currentSpawnedItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
        // A change of -10000 goes far past the rock's 30 life points, so it dies and, through its
        // pool controller, requests the next spawn.
        item.SetLifePoints(-10000,DamageType.Crush);
    }
 
    IEnumerator OffsetSpawn()
    {
        yield return new WaitForSeconds(spawnTimeOffset);
        HandleSpawning();
    }
 
    IEnumerator Respawn()
    {
        yield return new WaitForSeconds(reSpawnTime);
        Spawn();
    }
 
    public void Spawn(bool initPos = true)
    {
        // Only one instance is ever created; later spawns reactivate the same object.
        if(spawnedItem == null){
          spawnedItem = Instantiate(itemToSpawn, transform.position, transform.rotation);
          itemController = spawnedItem.GetComponent<IGameItem>();
          itemController.PoolController = this;
        }
        spawnedItem.SetActive(true);
   
        // With initPos, the item is reset to the spawner and pushed along the spawner's rotated
        // right axis, so a spawner rotated 90 degrees pushes straight up.
        if(initPos == true)
        {
            spawnedItem.transform.position = transform.position;
            spawnedItem.transform.rotation = transform.rotation;
 
            itemRb = spawnedItem.GetComponent<Rigidbody2D>();
            if(itemRb != null)
            {
                Vector2 angleVector = transform.rotation * Vector2.right;
                itemRb.AddForce(angleVector * force);
            }
        }
    }

    private void OnDrawGizmos()
    {
        
    }
}
