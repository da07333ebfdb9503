/*
 * Drives a pooled, physics-driven bomb that explodes on a hard impact or, in proximity mode, on
 * any solid contact. FixedUpdate compares each physics step's velocity with the previous one. A
 * large change, or a trigger contact, goes through SetLifePoints. When life reaches zero,
 * KillLifeform plays the explosion, damages nearby lifeforms and starts DestroyBomb. DestroyBomb
 * either destroys the object or hands it back to its spawner. OnEnable resets all per-life state,
 * which lets the spawner reuse the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CustomLibrary;

public class BombController : AbstractVulnerable, ILifeform, IGameItem {

    public LayerMask whatIsGround;
    public float heightResistance = 750f;
    public bool nonProxMode = false;

//--------------------------------------

    private ItemsSpawnerController poolController;
    private SpriteRenderer sprite;
    private Rigidbody2D rb;
    private RaycastHit2D[] hits;
    private Vector3 collisionPoint;
    private Vector3 prevVelocity;
    private float lifePoints;
    private float maxLifePoints;
    private float fallSpeed;
    private float fallInjury;
    private bool velocityTracked;

//--------------------------------------

    void OnEnable() {
        // Every field is set again here, because a pooled bomb is re-enabled after being made
        // static and hidden by KillLifeform.
        sprite = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;
        sprite.enabled = true;
        lifePoints = 30;
        maxLifePoints = lifePoints;
        prevVelocity = Vector3.zero;
        velocityTracked = false;

        // In non-proximity mode the point effector is switched off and OnTriggerEnter2D ignores
        // contacts, so only a hard impact can set the bomb off.
        if (nonProxMode) {
            GetComponent<PointEffector2D>().enabled = false;
        }
    }

    void FixedUpdate() {         

        // Checking is armed only after one step has stored a non-zero velocity, so the jump from
        // rest on the first step cannot count as an impact.
        if (!velocityTracked) {
            if (prevVelocity != Vector3.zero) {
                velocityTracked = true;    
            }
        } else {
            // This is the size of the velocity change over one physics step, not the speed itself.
            // For example, a previous velocity of (0,-800) and a current one of (0,0) give 800,
            // which is above the default 750.
            fallSpeed = Vector3.Distance(prevVelocity, rb.velocity);
            collisionPoint = transform.position;

            if (fallSpeed > heightResistance) {

                // collisionPoint ends as the last entry in the returned array, or stays at the
                // bomb's position when nothing lies within 50 units along the previous direction
                // of motion.
                hits = Physics2D.RaycastAll(transform.position, prevVelocity.normalized, 50, whatIsGround);

                foreach (RaycastHit2D hit in hits) {
                    collisionPoint = hit.point;
                }
                
                SetLifePoints(-10000, DamageType.Fall);
            }           
        }
        
        // This is stored after the check, so the next step compares against this step's velocity.
        prevVelocity = rb.velocity;
    }

    void Update() {

        // The volume is reset to silence every frame and only raised below when the bomb rolls on
        // something.
        GetComponent<AudioSource>().volume = 0;

        hits = Physics2D.LinecastAll(transform.position, transform.position + Vector3.down * 27, whatIsGround);

        if (hits.Length > 0) {
            foreach (RaycastHit2D hit in hits) {
                if (hit.collider.gameObject != this.gameObject) {
                    if (Mathf.Abs(rb.angularVelocity) <= 1) {
                        break;
                    }
                    // The rolling volume grows with the square of the spin, capped at 500. For
                    // example, an angular velocity of 250 gives (250/500)² = 0.25.
                    GetComponent<AudioSource>().volume = Mathf.Pow(Mathf.Clamp(Mathf.Abs(rb.angularVelocity), 0  , 500) / 500, 2);
                    return;
                }
            }
        }
        
    }
    public ItemsSpawnerController PoolController {
        get {
            return poolController;
        }
        set {
            poolController = value;
        }
    }

    /// <summary>
    /// Once life is zero the call returns 0 and does nothing, so KillLifeform runs at most once per
    /// life. The modifier first goes through GetDamageFactor, and the result is clamped to
    /// 0..maxLifePoints.
    /// </summary>
    public float SetLifePoints(float modifier, DamageType damageType) {
        if (lifePoints <= 0) {
            return 0;
        }

        lifePoints = Mathf.Clamp(lifePoints + GetDamageFactor(modifier, damageType), 0, maxLifePoints);
        
        if(lifePoints <= 0) {
            KillLifeform();
        }

        return lifePoints;
    }

    public void placeItemAtPositon(Vector3 position, bool noAnimation) {      
        transform.position = position;
        transform.rotation = Quaternion.identity;
    }

    public void disablePlacement() {

    }

	private void KillLifeform(float time = 0) {
        // Rotates the explosion so that its downward axis points along the last recorded velocity.
        Quaternion quat = Quaternion.FromToRotation(Vector2.down, prevVelocity);
        
        Helpers.GetFXManager().InstantiateFX((int)FXIndex.Explosion, collisionPoint, null, true, quat);

        
        sprite.enabled = false;
        transform.rotation = Quaternion.identity;
        // A static body stops moving and stops the FixedUpdate impact checks from building up
        // while the coroutine runs.
        rb.bodyType = RigidbodyType2D.Static;
        // Each other collider within 26 units that carries an ILifeform takes between -60 and -41
        // damage, since the int Random.Range leaves out -40. Another bomb hit this way goes
        // through its own SetLifePoints and can explode in turn.
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, 26f);

        foreach (Collider2D hitCollider in hitColliders) {
            if (hitCollider.gameObject != this.gameObject) {

                ILifeform lifeForm = hitCollider.gameObject.GetComponent<ILifeform>();

                if (lifeForm != null) {

                    lifeForm.SetLifePoints(Random.Range(-60, -40), DamageType.Explosion);

                    if (hitCollider.gameObject.CompareTag("Player")) {
                        Helpers.GetUIManager().disableGameControl();
                    }

                }

            }
        }
        
        StartCoroutine(DestroyBomb(time));
	}

    IEnumerator DestroyBomb(float time) {
		yield return new WaitForSeconds(time);
                
        if (poolController == null) {
            Destroy(this.gameObject, 0f);
        } else {
            // A spawner's attached trigger has its actions undone before the bomb is deactivated
            // and the spawner is asked to spawn again.
            if (poolController.trigger != null && poolController.trigger.itemAttached) {
                poolController.trigger.UndoActions();
            }            
            this.gameObject.SetActive(false);
            poolController.HandleSpawning();
        }
    }    

    void OnTriggerEnter2D(Collider2D other) {
        if (!nonProxMode && !other.isTrigger) {
            
            // A proximity detonation places the explosion 25 units below the bomb's position.
            collisionPoint = transform.position + Vector3.up * -25;
            SetLifePoints(-1000, DamageType.Crush);
           
        }
        
    }
}
