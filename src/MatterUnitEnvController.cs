/*
 * Controls one pooled unit of matter that can hang in a hinge-joint chain with lastMUnit and
 * nextMUnit, and can float on a DeathLiquid lake. The order is Awake caches components, OnEnable
 * resets it and raises the device's matter count, and BeginMatterLife finds any liquid below and
 * starts the lifespan timer. After that, FixedUpdate ages it and calls the powerup every step,
 * DestroyMe starts the decay animation, and DestroyMatter lowers the count and deactivates the
 * object. The powerup hooks run in the order OnMatterCreate, OnMatterLifeTime, OnMatterDecayInit,
 * OnMatterDecayFinished.
 */
using UnityEngine;
using CustomLibrary;
using System;
using UnityEngine.Experimental.Rendering.Universal;

public class MatterUnitEnvController : MonoBehaviour, ILifeform
{
    public Transform extras;
    public Transform lastMUnit, nextMUnit;
    public bool floating;
    /// <summary>
    /// Total life in seconds; remaining time is lifespan - age.
    /// </summary>
    public float lifespan;
    public AbstractPowerup currentPowerup;
    public SpriteRenderer matterRenderer;
    public float age;
    public Light2D light2D;

    /// <summary>
    /// OnEnable uses device and currentPowerup, so both must be assigned before the object is
    /// enabled.
    /// </summary>
    [HideInInspector]
    public HexMatterDeviceController device;

    Rigidbody2D rb;
    HingeJoint2D joint;
    Collider2D playerCollider;
    DeathLiquidController currentLake;
    Sprite[] matterAnimSprites;
    string powerUpName;
    bool allowMatterUpdating = false;
    bool decayMode = false; // to prevent from running code in SetLifePoints function
    /// <summary>
    /// Seconds built up toward the next 0.25 step of age.
    /// </summary>
    float period = 0;

    void OnEnable()
    {
        // Every field that a previous use may have changed is reset here, since units are reused.
        age = 0.25f;
        decayMode = false;
        floating = false;
        rb.bodyType = RigidbodyType2D.Static;
        matterRenderer.color = Color.white;
        joint.enabled = false;
        joint.connectedBody = null;
        device.matterCount++;
        allowMatterUpdating = false;
        currentPowerup.spritesMap.TryGetValue("MatterUnitAnim", out matterAnimSprites);
        
    }

    public void BeginMatterLife()
    {
        // The first DeathLiquid within 24 units wins; if none is found, a 23-unit line down is
        // tried.
        foreach(Collider2D c in Physics2D.OverlapCircleAll(this.transform.position, 24))
            if(c.CompareTag("DeathLiquid")) 
            {
                currentLake = c.GetComponentInParent<DeathLiquidController>();
                floating = true;
                break;
            }
        if(!floating)
        {   
            foreach (RaycastHit2D c in Physics2D.LinecastAll(this.transform.position, this.transform.position + Vector3.down * 23))
                if (c.collider != null && c.collider.CompareTag("DeathLiquid"))
                {
                    currentLake = c.collider.GetComponentInParent<DeathLiquidController>();
                    floating = true;
                    break;
                }
        }

        currentPowerup.OnMatterCreate(this);
        this.allowMatterUpdating = true;

        // A later changeLifeSpan replaces this timer.
        Invoke("DestroyMe", lifespan); // natural destroy
    }
    
    void Awake()
    {
        matterRenderer = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        joint = GetComponent<HingeJoint2D>();
        playerCollider = Helpers.GetCharacter().GetComponent<Collider2D>();
    }

    void OnDisable()
    {
        // Drops a pending DestroyMe so a disabled, reused unit is not killed by its old timer.
        CancelInvoke();
    }

    void FixedUpdate()
    {
        // Age grows in 0.25 steps; at a 0.02 s physics step an increment happens about every 0.26
        // s.
        if(period>.25f)
        {
            age += .25f;
            period = 0;
        }
        period += Time.deltaTime;
        
        if (this.allowMatterUpdating)
        {
            //play water sound
            AudioSource audioSource = GetComponent<AudioSource>();
            // The looping sound from device.audioClips[1] starts once, at a random pitch from 0.8
            // to 1.2.
            if (!audioSource.isPlaying)
            {
                audioSource.clip = device.audioClips[1];
                audioSource.loop = true;
                audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
                audioSource.Play();
            }

            currentPowerup.OnMatterLifeTime(this);
        }

        //linear effect (in case of 2 matters on different lakes with the same name, the effect has a bug)
        if (floating && rb.IsTouching(playerCollider) && currentLake.flowDirection != 0)
            playerCollider.transform.position += currentLake.flowDirection * Vector3.right * (currentLake.flowIntensity * 3);
    }

    void LateUpdate()
    {
        //matter animation based on sprite names
        string spriteName = matterRenderer.sprite.name;
        // Replaces the current frame with the same-named sprite from the powerup's
        // "MatterUnitAnim" set; if no name matches, the sprite stays.
        Sprite mSprite = Array.Find(matterAnimSprites, item => item.name == spriteName);
        if (mSprite) // animate matter if found matched sprite name
            matterRenderer.sprite = mSprite;
    }

    /// <summary>
    /// Sets the remaining time to newLifeSpan by moving age. Example: lifespan 10 and age 4 leave
    /// 6, so (3, true) makes age 7 with a 3 s timer, while (8, true) changes nothing. A value of
    /// 0.0001 or less starts decay at once.
    /// </summary>
    public void changeLifeSpan(float newLifeSpan, bool decreaseOnly = false)
    {
        if (this.decayMode)
            return;

        if (decreaseOnly && lifespan - age <= newLifeSpan)
            return;

        CancelInvoke("DestroyMe");

        age = lifespan - newLifeSpan;

        if (newLifeSpan > 0.0001f)
            Invoke("DestroyMe", newLifeSpan);
        else
            DestroyMe();
        
    }

    public float SetLifePoints(float modifier, DamageType damageType)
    {
        if (this.decayMode)
            return 0;

        // New remaining time = remaining + max * factor / 100, clamped to 0 to lifespan. Example:
        // remaining 6, max 20 and factor -10 give 6 - 2 = 4, which is also the value returned.
        float max = GlobalControl.gcInstance.usablePowerups[0].lifeSpan;
        float returnedValue = Mathf.Clamp((lifespan - age) + (max * currentPowerup.GetDamageFactor(modifier, damageType)) / 100, 0, lifespan);
        this.changeLifeSpan(returnedValue);
        return returnedValue;
    }

    public void KillLifeform(float time = 0)
    {
        DestroyMe();
    }

    void DestroyMe()
    {
        // Once decaying, a later kill or the natural timer changes nothing.
        if (this.decayMode)
            return;
        this.allowMatterUpdating = false;
        this.decayMode = true;

        // turn off joint
        this.rb.bodyType = RigidbodyType2D.Static;
        this.joint.enabled = false;

        // Both neighbours are unlinked and the next unit's joint is turned off, so the chain
        // splits at this unit.
        if (this.nextMUnit != null)
        {
            GameObject next = this.nextMUnit.gameObject;
            next.GetComponent<MatterUnitEnvController>().lastMUnit = null; // disconnect next MU
            next.GetComponent<HingeJoint2D>().enabled = false; // turn off chain
        }

        if (this.lastMUnit != null) // disconnect previous Mu
        {
            this.lastMUnit.gameObject.GetComponent<MatterUnitEnvController>().nextMUnit = null;
        }

        // The unit stays visible while decaying until the animation reaches DestroyMatter.
        this.GetComponent<Animator>().SetTrigger("decay");
        this.currentPowerup.OnMatterDecayInit(this);
    }

    void DestroyMatter() // called by animation event, not to destroy midway
    {
        // Matches the increment in OnEnable, so the device count only covers units that have not
        // finished decaying.
        device.matterCount--;
        this.currentPowerup.OnMatterDecayFinished(this);
        this.decayMode = false;
        gameObject.SetActive(false);
    }
}
