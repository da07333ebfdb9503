/*
 * Runs the player character: Update reads input, tests ground contact with an overlap circle and
 * handles crouching, jumping, facing, fall injury, healing and the life-driven screen effects,
 * while FixedUpdate applies horizontal velocity and plays the landing thud. Start must run first,
 * because it pulls saved life from GlobalControl and caches the Rigidbody2D, Animator, two
 * AudioSources and the camera Volume overrides that everything else uses. All damage and healing
 * from outside goes through SetLifePoints, which at zero life calls KillLifeform and from there
 * the UI's loseGame. Most steps only run while the UI state is InGame or MoveDisabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CustomLibrary;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class MainCharacterController : AbstractVulnerable, ILifeform, iCameraGuest
{
    /// <summary>
    /// The inspector value only sets maxLifePoints in Start; the live value is then replaced by the
    /// saved one.
    /// </summary>
    [Range(0, 100)]
    public float lifePoints = 100.0f;
    
    public PlayerData localPlayerData;
    public float maxSpeed = 1000.0f;
    /// <summary>
    /// Impulse size of a jump, scaled by assignedVerticalMove (0.7 to 1) and movementFactor.
    /// </summary>
    public int maxJumpForce = 5300;
    public float movementFactor = 1.0f;
    /// <summary>
    /// Indices used here: 0 death on landing, 1 to 5 footsteps, 7 landing thud, 8 jump, 9 hit, 10
    /// looping drown sound, 13 bloody death.
    /// </summary>
    public AudioClip[] audioClips;
    [Range(.5f, 10.0f)]
    public float healPoints = 2f;
    /// <summary>
    /// Shared by the ground check and by the liquid check in SetLifePoints.
    /// </summary>
    public float groundRadius = 8.5f;

    public GameObject torsoObject;

    public Transform groundCheck;
    public LayerMask whatIsGround;
    public LayerMask whatIsSloppy;
    public LayerMask whatIsCameraLimit;

    [HideInInspector]
    public bool facingRight = true;
    public bool disabledGameplay = false; //used for entering code and when player lost the game
    [HideInInspector]
    public bool crouched = false;
    [HideInInspector]
    public ArmAimController torsoController;

    Rigidbody2D rb;
    Animator anim;
    UIManager gameUI;
    bool grounded;
    
    /// <summary>
    /// The first source plays one-shots and the drown loop; the second only carries breathing,
    /// whose volume Update sets from life.
    /// </summary>
    AudioSource _audioSource, _breathAudioSource;
    Volume postPro;
    Vignette blackening;
    ChromaticAberration distort;
    ColorAdjustments uncolor;
    Image lifeSignOverlay;
    Color lifeSignColor;
    Collider2D[] collidersInGround;

    /// <summary>
    /// fallInjury holds damage built up while airborne and is applied once on landing.
    /// </summary>
    float fallSpeed;
    float verticalMove;
    float horizontalMove;
    float slopeDeg;
    float camCrouch;
    float fallInjury;
    /// <summary>
    /// Alpha of the HUD life overlay, set from 0 to 1 by damage and lowered each frame.
    /// </summary>
    float lifeSignIntensity;
    /// <summary>
    /// Restored by DoStandUp after crouching cut maxSpeed to 40%.
    /// </summary>
    float initialMaxSpeed;
    float maxLifePoints;
    float assignedVerticalMove;
    int i;
    bool groundedOnSloppy;
    bool verticalPressed;
    bool insideL, insideR, insideU, insideD;
    bool lifeSignFadeLonger = false;
    /// <summary>
    /// While set, Update forces horizontal input to 0.
    /// </summary>
    bool movementLock = false;
    /// <summary>
    /// Stays true until the jump axis returns to 0, so holding the button jumps once.
    /// </summary>
    bool jumpExecuted = false;
    bool jumpBegun = false;
    bool jumpHold = false;
    private float prevVerticalMove = 0;
    /// <summary>
    /// Vertical velocity from the previous physics step, used to detect a landing.
    /// </summary>
    private float prevVerticalVel;
    private bool prevGrounded = false;

    // Use this for initialization
    void Start()
    {
        // Taken before lifePoints is overwritten, so the inspector value becomes the cap used by
        // SetLifePoints.
        maxLifePoints = lifePoints;
        // A saved value of 0 is reset to 100 so the level does not start with a dead player.
        if(GlobalControl.gcInstance.savedPlayerData.lifePoints == 0)
        {
            GlobalControl.gcInstance.savedPlayerData.lifePoints = 100;
        }

        GlobalControl.gcInstance.player = this;
        localPlayerData = GlobalControl.gcInstance.savedPlayerData;

        lifePoints = localPlayerData.lifePoints;
        torsoController = torsoObject.GetComponent<ArmAimController>();
        gameUI = Helpers.GetUIManager();
        rb = GetComponent<Rigidbody2D>();        
        anim = GetComponent<Animator>();
        initialMaxSpeed = maxSpeed;
        postPro = Camera.main.GetComponentInChildren<Volume>();
        postPro.profile.TryGet<Vignette>(out blackening);
        postPro.profile.TryGet<ChromaticAberration>(out distort);
        postPro.profile.TryGet<ColorAdjustments>(out uncolor);
        lifeSignOverlay = gameUI.HUD_life;
        // Needs at least two AudioSource components, and their order decides which one breathes.
        _audioSource = GetComponents<AudioSource>()[0];
        _breathAudioSource = GetComponents<AudioSource>()[1];
        _breathAudioSource.volume = 0;
    }

    private void FixedUpdate()
    {
        //check if in game, if not return - no game control
        if (gameUI.gameState != GameStates.InGame && gameUI.gameState != GameStates.MoveDisabled)
            return;

        if (gameUI.gameState == GameStates.InGame)
        {
            // Only the x velocity is written, so gravity and jump impulses keep control of y; in
            // MoveDisabled the velocity is left untouched.
            rb.velocity = new Vector2(horizontalMove * maxSpeed * movementFactor, rb.velocity.y);
            
            //play fall sound
            float fallVelThresholdMin = -200;
            float fallVelThresholdMax = -520;
            // A landing is a near-zero vertical speed after a step faster than -200 downward.
            // Volume example: previous -360 gives (360-200)/320 = 0.5; -520 gives 1, and faster
            // falls clamp to 1 after the ±0.017 jitter.
            if(Mathf.Abs(rb.velocity.y) < 0.001 && prevVerticalVel < fallVelThresholdMin)
            {
                if (gameUI.gameState != GameStates.MoveDisabled)
                {
                    float vol = Mathf.Abs((-prevVerticalVel + fallVelThresholdMin) / (fallVelThresholdMin - fallVelThresholdMax));
                    _audioSource.PlayOneShot(audioClips[7], Mathf.Clamp01(UnityEngine.Random.Range(vol - 0.017f, vol + 0.017f)));
                }
            }
            prevVerticalVel = rb.velocity.y;
        }
    }

    void Update()
    {
        // Recomputed every frame; any non-trigger collider on the ground layers inside the circle
        // counts.
        grounded = false;
        collidersInGround = Physics2D.OverlapCircleAll(groundCheck.position, groundRadius, whatIsGround); // slow
        foreach (Collider2D c in collidersInGround)
            if (!c.isTrigger)
            { 
                grounded = true; 
                break;
            }
        // The step sound plays only on the frame where air turns into ground.
        if (!prevGrounded && grounded && gameUI.gameState != GameStates.MoveDisabled)
        {
            PlayStepSound(UnityEngine.Random.Range(.1f, 0.3f));
        }
        prevGrounded = grounded;
        anim.SetBool("ground", grounded);


        //check if in game, if not return - no game control
        if (gameUI.gameState == GameStates.InGame || gameUI.gameState == GameStates.MoveDisabled)
        {
            if (gameUI.gameState == GameStates.InGame)
            {
                // Only read in InGame, so in MoveDisabled the last axis value is kept.
                verticalMove = Input.GetAxis("TrueJump");
            }
            horizontalMove = 0f;
            if(!disabledGameplay) // used for entering the code
            {
                horizontalMove = Input.GetAxis("Horizontal");
                if (movementLock)
                    horizontalMove = 0f;
            }
            anim.SetFloat("vSpeed", rb.velocity.y);

            if (grounded)
            {
                //crouching
                if (verticalMove < -0.001f)
                {
                    if (!crouched)
                    {
                        crouched = true;
                        anim.SetBool("crouched", true);

                        anim.ResetTrigger("goStandUp");
                        anim.SetTrigger("goCrouch");
                        // Crouching walks at 40% speed and lowers the camera target by 60 units in
                        // TakeCamera.
                        maxSpeed = initialMaxSpeed * 0.4f;
                        camCrouch = 60;
                    }
                }
                else
                {
                     // Casts 30 units upward from 5 units below the pivot; while ground geometry
                     // is overhead the player stays crouched even with no input.
                     RaycastHit2D hit = Physics2D.Raycast(transform.position + Vector3.down * 5, Vector3.up, 30, whatIsGround);
                    
                    if (hit.collider == null) // if crouching and there are no objects over head
                    {
                        DoStandUp();
                    }
                        
                }

                // A jump fires when the axis reaches 1, or on release after a partial press.
                // Strength example: releasing at 0.4 clamps to 0.7, releasing at 0.85 uses 0.85.
                if((verticalMove == 0 && prevVerticalMove > 0) || verticalMove == 1)
                {
                    if (jumpExecuted == false)
                    {
                        _audioSource.PlayOneShot(audioClips[8]);

                        // assign verticalMove
                        const float MIN_JUMP_FORCE = 0.7f;
                        assignedVerticalMove = Mathf.Clamp(verticalMove == 1 ? verticalMove : prevVerticalMove, MIN_JUMP_FORCE, 1f);

                        // Clearing vertical velocity first makes the impulse give the same height
                        // however the player was moving.
                        rb.velocity = new Vector2(rb.velocity.x, 0);
                        rb.AddForce(Vector2.up * maxJumpForce * assignedVerticalMove * movementFactor, ForceMode2D.Impulse);
                        grounded = false; // not to execute the below code, when fell
                        
                        jumpExecuted = true;
                    }
                }
                if(verticalMove == 0 && jumpExecuted == true)
                {
                    jumpExecuted = false;
                }

                // Divides by the current maxSpeed, so the crouched walk reports the same ratio as
                // the normal walk.
                anim.SetFloat("speed", Mathf.Abs(rb.velocity.x / maxSpeed));



                // Moving opposite to where the torso aims sets moveBackwards, and the body flips
                // only when the torso's aim and the movement direction agree, so facing follows
                // the aim.
                if (horizontalMove > 0)
                {
                    anim.SetBool("moveBackwards", torsoController.flipped);
                    if (!facingRight && !torsoController.flipped)
                        Flip();
                }
                else if (horizontalMove < 0)
                {
                    anim.SetBool("moveBackwards", !torsoController.flipped);
                    if (facingRight && torsoController.flipped)
                        Flip();
                }
            }
            else
            {
                // Being airborne always ends a crouch.
                DoStandUp();
            }

        }

        // Stored every frame, whatever the game state, for the release test on the next frame.
        prevVerticalMove = verticalMove;
        lifeSignColor = lifeSignOverlay.color;
        lifeSignColor.a = lifeSignIntensity;
        lifeSignOverlay.color = lifeSignColor;
        // The fade is per frame, not per second: from 1 it takes about 17 frames, or 100 frames
        // after death.
        if(lifeSignIntensity > 0)
            lifeSignIntensity -= lifeSignFadeLonger ? 0.01f : 0.06f;

        if (!grounded)
        {
            // While falling faster than 750 the injury is (speed - 750) * 0.27, so -900 gives
            // 40.5; the last value that qualifies before touching ground is kept.
            fallSpeed = rb.velocity.y;
            const float MAX_FALL_SPEED = 750;
            const float INJURY_AMOUNT = 0.27f;
            if(fallSpeed < -MAX_FALL_SPEED)
                fallInjury = Mathf.Abs(-MAX_FALL_SPEED - fallSpeed)*INJURY_AMOUNT;
        }
        else
        {
            if(fallInjury > 0)
            {
                // Fall damage also sets non-control animation 2 and clears grounded inside
                // SetLifePoints.
                SetLifePoints(-fallInjury, DamageType.Fall);
            }
            // A damaging landing or the NCFalling state takes control away and picks animation 3
            // if alive, or the death sound and animation 4 if not.
            if (fallInjury > 0 || anim.GetCurrentAnimatorStateInfo(0).IsName("NCFalling"))
            {
                gameUI.disableGameControl();
                if (lifePoints > 0)
                {
                    anim.SetInteger("nonControlAnimation", 3);
                }
                else
                {
                    _audioSource.PlayOneShot(audioClips[0]);
                    anim.SetInteger("nonControlAnimation", 4);
                }
            }
            // Cleared on every grounded frame so the injury is applied only once.
            fallInjury = 0;
        }


        if(disabledGameplay || gameUI.gameState == GameStates.MoveDisabled)
        {
            _breathAudioSource.volume = 0f;
        }
        else if(lifePoints > 0)
        {
            // Volume = 0.65 - 0.01 * life: 100 life gives -0.35, clamped to 0; 30 life gives 0.35.
            const float BREATH_VOLUME_P1 = 0.65f;
            const float BREATH_VOLUME_P0 = -0.01f;
            _breathAudioSource.volume = 
                Mathf.Clamp(lifePoints * BREATH_VOLUME_P0 + BREATH_VOLUME_P1, 0f, 1f);
        }
        //check if in game, if not return - no game control
        if(gameUI.gameState == GameStates.InGame || gameUI.gameState == GameStates.MoveDisabled)
        {
        // lifePoints handling
        if (lifePoints < 100)
        {
            const float BLACKNESS_P0 = -0.0033f, BLACKNESS_P1 = 0.33f;
            const float DISTORTION_P0 = -0.0059f, DISTORTION_P1 = 0.59f;
            const float DESATURATION_P0 = 58f, DESATURATION_P1 = -58f;
            // Heals healPoints per second, so at 2 it takes 25 s from 50 to 100; an overshoot
            // above 100 is cut back to 100 on the next frame by the else branch.
            if(!disabledGameplay)
                lifePoints += healPoints * Time.deltaTime;
            // Vignette and aberration fall linearly to 0 at 100 life; saturation (-100 to 100) goes
            // from -58 at 0 life to 0 at 100.
            blackening.intensity.value = BLACKNESS_P0 * lifePoints + BLACKNESS_P1;
            distort.intensity.value = DISTORTION_P0 * lifePoints + DISTORTION_P1;
            uncolor.saturation.value = lifePoints/100 * DESATURATION_P0 + DESATURATION_P1;
        }
        else
        {
            // With gameplay disabled a value above 100 is left as is, while the effects are still
            // cleared.
            if (!disabledGameplay) 
                lifePoints = 100;
            blackening.intensity.value = 0.0f;
            distort.intensity.value = 0.0f;
            uncolor.saturation.value = 0f;
        }
        }

    }

    /// <summary>
    /// The camera target leads by 0.3 of the horizontal speed and looks down by 0.25 of the
    /// downward speed only. For example, vx 500 shifts it 150 to the right; it sits 30 above the
    /// pivot, or 30 lower than that while crouched.
    /// </summary>
    public Vector2 TakeCamera()
    {
        return new Vector2(transform.position.x + rb.velocity.x * .3f,
            transform.position.y + 30 - camCrouch + (rb.velocity.y < 0? rb.velocity.y : 0)* .25f );
    }

    /// <summary>
    /// Does nothing unless crouched, so Update can call it every frame.
    /// </summary>
    void DoStandUp()
    {
        if (crouched)
        {
            crouched = false;
            anim.SetBool("crouched", false);

            anim.ResetTrigger("goCrouch");
            anim.SetTrigger("goStandUp");
            maxSpeed = initialMaxSpeed;
            camCrouch = 0F;
        }
    }

    /// <summary>
    /// Mirrors by negating the x scale, which flips all child transforms as well.
    /// </summary>
    public void Flip()
    {
        facingRight = !facingRight;

        Vector3 scale = transform.localScale;
        scale.x *= -1;
        transform.localScale = scale;
    }

    /// <summary>
    /// Returns 0 without change once dead. Only hits below -17 play sounds: Drown checks for a
    /// DeathLiquid collider 50 units above the ground check and starts the loop, or stops it when
    /// outside the liquid; Shoots plays the hit sound only if the hit leaves the player alive. The
    /// change goes through the inherited GetDamageFactor and is clamped to 0 to maxLifePoints.
    /// </summary>
    public float SetLifePoints(float modifier, DamageType damageType)
    {
        if (lifePoints <= 0)
            return 0;
        
        if (modifier < -17)
        {
            if (damageType == DamageType.Drown)
            {
                Collider2D[] bodyOverlaps = Physics2D.OverlapCircleAll(groundCheck.position + Vector3.up*50, groundRadius, LayerMask.GetMask("LevelGeometry")); // slow
                bool inLiquid = false;
                foreach (Collider2D c in bodyOverlaps)
                    if (c.tag == "DeathLiquid")
                    { 
                        inLiquid = true;
                        // Any sound already playing on this source keeps playing, so the loop is
                        // not restarted every hit.
                        if (_audioSource.isPlaying)
                            break;
                        _audioSource.clip = audioClips[10];
                        _audioSource.loop = true;
                        _audioSource.volume = 1.2f;
                        _audioSource.Play();
                        break;
                    }
                if(!inLiquid)
                {
                    _audioSource.Stop();
                    _audioSource.clip = null;
                    _audioSource.loop = false;
                    _audioSource.volume = 1f;
                }
            }
            else if (damageType == DamageType.Shoots) // if death by shooting and sound is not playing yet, play shoot audio
            {
                if (Mathf.Clamp(lifePoints + GetDamageFactor(modifier, damageType), 0, maxLifePoints) > 0) 
                    _audioSource.PlayOneShot(audioClips[9]);
            }
            else
                _audioSource.PlayOneShot(audioClips[9]);
            
            
        }
        lifePoints = Mathf.Clamp(lifePoints + GetDamageFactor(modifier, damageType), 0, maxLifePoints);

        if (modifier < 0)
        {
            // Uses the raw modifier, not the factored damage: -10 gives 0.5, and -20 or below
            // gives a full overlay.
            lifeSignIntensity = Mathf.Abs(Mathf.Clamp(modifier, -20, 0)) / 20f;
        }
        if (damageType == DamageType.Fall)
        {
            anim.SetInteger("nonControlAnimation", 2);
            grounded = false;
        }
        if (lifePoints <= 0)
        {
            // Reports the scene, time since load, position and damage type before the death
            // sequence starts.
            AnalyticsEvent.LevelFail(SceneManager.GetActiveScene().name, 
            new Dictionary<string, object>
                {
                    { "time_elapsed", Time.timeSinceLevelLoad},
                    { "place", this.transform.position},
                    { "reason", damageType}
                });
            KillLifeform();
        } 
        return lifePoints;
    }

    /// <summary>
    /// Start reads this value back on the next scene load.
    /// </summary>
    public void SavePlayerInfo() 
    {
        GlobalControl.gcInstance.savedPlayerData.lifePoints = lifePoints;
    }

    /// <summary>
    /// Sets fixed death visuals, a slow overlay fade and silent breathing, then hands over to the
    /// UI's loseGame.
    /// </summary>
    public void KillLifeform(float time = 0)
    {
        lifePoints = 0;
        lifeSignIntensity = 1.0f;
        lifeSignFadeLonger = true;
        blackening.intensity.value = 0.34f;
        distort.intensity.value = 0.6f;
        uncolor.saturation.value = -70f;
        _breathAudioSource.volume = 0;
        gameUI.loseGame();
    }

    /// <summary>
    /// Zeroes velocity now; Update then keeps horizontal input at 0 until UnlockTranslation.
    /// </summary>
    public void LockTranslation()
    {
        movementLock = true;
        rb.velocity = Vector2.zero;
    }
    public void UnlockTranslation()
    {
        movementLock = false;
    }
    public void ReEnableGameControl()
    {
        gameUI.reEnableGameControl();
    }
    public void PlaySoundByIndex(int index)
    {
        _audioSource.PlayOneShot(audioClips[index]);
    }
    public void PlayBloodyDeath()
    {
        _audioSource.PlayOneShot(audioClips[13]);
    }
    public void PlayMuffledStepSound()
    {
        // The result is 0.4 * 0.4 = 0.16 volume.
        PlayStepSound(0.4f);
    }
    public void PlayStepSound()
    {
        // Random.Range with int bounds picks clips 1 to 5; volume is 0.4, or 0.16 while crouched.
        _audioSource.PlayOneShot(audioClips[UnityEngine.Random.Range(1, 6)], 0.4f * (crouched ? 0.4f : 1));
    }
    public void PlayStepSound(float volume)
    {
        // The volume given is scaled by 0.4, so the landing's 0.1 to 0.3 becomes 0.04 to 0.12.
        _audioSource.PlayOneShot(audioClips[UnityEngine.Random.Range(1, 6)], 0.4f * volume);
    }

    public void DisableGameplay()
    {
        // Only a grounded player is stopped; in the air the current fall continues.
        if (grounded)
            rb.velocity = Vector2.zero;
        disabledGameplay = true;
    }

    void OnDrawGizmos()
    {
    }
}
