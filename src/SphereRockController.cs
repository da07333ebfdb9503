/*
 * A rolling rock with 30 life points that can be placed at a position, takes fall damage and
 * crushes lifeforms it lands on. Each frame it either eases toward a placement target or casts a
 * line downward to find ground. While airborne it records its vertical speed and any fall injury
 * past a speed threshold; on landing it plays an impact sound and applies that injury to itself in
 * full and to lifeforms below at 30%. At zero life it destroys itself or, if it belongs to a
 * spawner, undoes the spawner's trigger, deactivates and asks for a respawn.
 */
using UnityEngine;
using CustomLibrary;

public class SphereRockController : AbstractVulnerable, ILifeform, IGameItem
{
    public LayerMask whatIsGround;
    public float lifePoints;

    public AudioClip hitGround;

    private ItemsSpawnerController poolController;
    public ItemsSpawnerController PoolController {
        get {return poolController;}
        set {poolController = value;}
    }

    private Vector3 posDest;
    private bool moveTo;
    private Rigidbody2D rb;
    private RaycastHit2D[] hits;

    private ILifeform hitLifeForm;
    private float maxLifePoints;
    private float fallSpeed;
    private float fallInjury;

    private bool hitHappened;
    private bool justHit;

    /// <summary>
    /// Life is reset on every enable, so an instance reactivated by its spawner comes back at full
    /// health.
    /// </summary>
    public void OnEnable()
    {
        rb = GetComponent<Rigidbody2D>();
        lifePoints = 30f;
        maxLifePoints = lifePoints;
    }

    /// <summary>
    /// Without animation the rock snaps upright to the position; otherwise Update eases it there
    /// until disablePlacement clears moveTo.
    /// </summary>
    public void placeItemAtPositon(Vector3 position, bool noAnimation)
    {   
        if (noAnimation)
        {
            transform.position = position;
            transform.rotation = Quaternion.identity;
        }
        else
        {
            posDest = position;
            moveTo = true;
        }
    }

    public void disablePlacement(){
        moveTo = false;
    }

    public float SetLifePoints(float modifier, DamageType damageType)
    {
        // A dead rock ignores further changes and returns 0, so KillLifeform runs once per life.
        if (lifePoints <= 0) return 0;

        // The change is scaled by GetDamageFactor for its damage type, then clamped between 0 and
        // maxLifePoints.
        lifePoints = Mathf.Clamp(lifePoints + GetDamageFactor(modifier, damageType), 0, maxLifePoints);
        if (lifePoints <= 0) KillLifeform(0);

        return lifePoints;
    }

    void KillLifeform(float time = 0)
    {
        CustomLibrary.Helpers.GetFXManager().InstantiateFX((int)FXIndex.Dust, transform.position);
        if(poolController == null)
            Destroy(gameObject, 0);
            else{
                // The socket's actions are undone only while the rock is still attached, before it
                // is hidden and a respawn is requested.
                if(poolController.trigger != null && poolController.trigger.itemAttached){
                    poolController.trigger.UndoActions();
                }
                gameObject.SetActive(false);
                poolController.HandleSpawning();
            }
    }

    // Update is called once per frame
    void Update()
    {
        // The rolling sound is muted every frame and raised again only while ground is below the
        // rock and it spins.
        GetComponent<AudioSource>().volume = 0;
        if (moveTo)
        {
            // Each frame covers 30% of the remaining distance and rotation, so the rock approaches
            // the target without jumping to it.
            transform.position = Vector3.Lerp(transform.position, posDest, 0.3f);
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, 0.3f);
        }
        else
        {
            // Looks 27 units down against the ground layers; the rock's own collider can be among
            // the hits.
            hits = Physics2D.LinecastAll (transform.position, transform.position + Vector3.down * (20 +  7), whatIsGround);
            if(hits.Length > 0) {
                foreach (RaycastHit2D h in hits)
                {
                    if (h.collider.gameObject != gameObject)
                    {
                       if( Mathf.Abs(rb.angularVelocity) > 1)
                       GetComponent<AudioSource>().volume = Mathf.Pow( (Mathf.Clamp(Mathf.Abs(rb.angularVelocity), 0, 500) ) / 500, 2);

                        break;
                    }
                }
            }

            // Hitting nothing, or only itself, counts as airborne; the first grounded frame sets
            // justHit so the landing sound plays once.
            if(hits.Length == 0 || (hits.Length == 1 && hits[0].collider.gameObject == gameObject))
            {
                hitHappened = false;
            }
            else if (!hitHappened)
            {
                justHit = true;
                hitHappened = true;
            }

            if (!hitHappened)
            {
                fallSpeed = rb.velocity.y;
                // Only speed past -750 hurts: falling at -1000 with mass 1 gives |-750 - (-1000)|
                // × 1 × 5 = 1250 injury.
                if (fallSpeed < -750)
                {
                    fallInjury = (Mathf.Abs(-750 - fallSpeed) * rb.mass * 5);
                }
            }
            else
            {
                if(justHit){
                    // Landing volume follows the last airborne fall speed, capped at 700.
                    GetComponent<AudioSource>().PlayOneShot(hitGround, Mathf.Clamp(Mathf.Abs(fallSpeed), 0, 700) / 700);
                    justHit = false;
                }

                if (fallInjury > 0)
                {
                    foreach (RaycastHit2D h in hits)
                    {
                        if (h.collider.gameObject != gameObject)
                        {
                            hitLifeForm = h.collider.GetComponent<ILifeform>();
                            // Lifeforms below take 30% of the injury while the rock takes the full
                            // amount as fall damage, and clearing the injury makes it apply once
                            // per landing.
                            if (hitLifeForm != null) hitLifeForm.SetLifePoints(-(fallInjury * 0.3f), DamageType.Crush);
                        }
                    }
                    SetLifePoints(-fallInjury, DamageType.Fall);
                    fallInjury = 0;
                }
            }
        }
    }
}
