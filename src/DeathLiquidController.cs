/*
 * Drives a pool of deadly liquid. It sizes three buoyancy colliders (player, bodies, matter) to
 * the liquid sprite and applies an optional horizontal current. A lifeform that enters is damaged
 * every half second until it leaves or dies. While the player is inside, the coroutine holds the
 * game in a move-disabled state. itemsInLiquid records which objects already have a damage
 * coroutine running, so the same object never starts a second one. Each frame it also disables the
 * hex device when the on-screen point sits just above liquid, and keeps the ambient sound on the
 * surface nearest the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CustomLibrary;

public class DeathLiquidController : MonoBehaviour {

    public BoxCollider2D playerCollider;
    public BoxCollider2D bodiesCollider;
    public BoxCollider2D matterCollider;

    public LayerMask levelOnly;

    public float injury = 34f;

    [Range(-1, 1)]
    public int flowDirection = 0;

    public float flowIntensity = 0f;

    [SerializeField]
    private AudioSource sound;

    //--------------------------------

    private HexMatterDeviceController device;

    private Vector2 positionA;
    private Vector2 positionB;

    private BoxCollider2D liquidCollider;
    private SpriteRenderer liquidSprite;

    /// <summary>
    /// Holds objects that have a running DecreaseLifeform coroutine. An entry is removed when that
    /// coroutine ends.
    /// </summary>
    private List<GameObject> itemsInLiquid;

    private Vector3 positionPoint;

    //----------
    private BuoyancyEffector2D playerEffector;
    private BuoyancyEffector2D bodiesEffector;
    private BuoyancyEffector2D matterEffector;

    void Start() {

        device = Helpers.GetCharacter().GetComponent<HexMatterDeviceController>();
        liquidCollider = GetComponent<BoxCollider2D>();
        liquidSprite = GetComponent<SpriteRenderer>();
        itemsInLiquid = new List<GameObject>();

        playerEffector = playerCollider.GetComponent<BuoyancyEffector2D>();
        bodiesEffector = bodiesCollider.GetComponent<BuoyancyEffector2D>();
        matterEffector = matterCollider.GetComponent<BuoyancyEffector2D>();

        playerCollider.size = liquidSprite.size;
        bodiesCollider.size = liquidSprite.size;
        matterCollider.size = liquidSprite.size;

        // Half the collider height puts the buoyancy surface at the top edge of a collider centred
        // on the liquid.
        playerEffector.surfaceLevel = playerCollider.size.y / 2;
        bodiesEffector.surfaceLevel = bodiesCollider.size.y / 2;
        matterEffector.surfaceLevel = matterCollider.size.y / 2;

        if (flowDirection != 0) {
            // A flowDirection of 1 pushes at 0 degrees (right) and -1 pushes at 180 degrees
            // (left). At 0 there is no current.
            playerEffector.flowAngle = (flowDirection == 1) ? 0 : 180;
            playerEffector.flowMagnitude = flowIntensity;

            bodiesEffector.flowAngle = (flowDirection == 1) ? 0 : 180;
            bodiesEffector.flowMagnitude = flowIntensity;

            matterEffector.flowAngle = (flowDirection == 1) ? 0 : 180;
            matterEffector.flowMagnitude = flowIntensity;
        }

        // The ambient volume is five times the absolute flow, capped at 1. For example, an
        // intensity of 0.1 gives 0.5, and still liquid is silent.
        sound.volume = Mathf.Clamp01(Mathf.Abs(flowIntensity) * 5);
    }

    void OnTriggerEnter2D(Collider2D collider) {
        RaycastHit2D[] hits = new RaycastHit2D[1];

        // A splash plays at the first hit below the entering collider, even for objects that take
        // no damage.
        if (collider.Raycast(Vector2.down, hits) > 0)
            Helpers.GetFXManager().InstantiateFX(FxEnum.WATER_NORMAL, hits[0].point);

        ILifeform lifeForm = collider.GetComponent<ILifeform>();

        if (lifeForm == null) {
            return;
        }

        // A second trigger entry from an object already being drained is ignored, so damage never
        // stacks.
        bool isInList = false;

        foreach (GameObject cachedInLiquid in itemsInLiquid) {
            if (cachedInLiquid == collider.gameObject) {
                isInList = true;
                break;
            }
        }

        if (isInList) {
            return;
        }

        bool isTrueSpot = false;

        var colliderPos = collider.transform.position;

        // Non-player lifeforms count at once. The player counts only if the point 32 units below
        // its pivot is inside the liquid, or 64 units below when crouched. A shallow touch
        // therefore does nothing.
        if(!collider.CompareTag("Player")) {
             isTrueSpot = true;
        } else if(liquidCollider.OverlapPoint(new Vector2(colliderPos.x, colliderPos.y - 32))) {
            isTrueSpot = true;
        } else if (collider.GetComponent<MainCharacterController>().crouched && liquidCollider.OverlapPoint(new Vector2(colliderPos.x, colliderPos.y - 64))) {
            isTrueSpot = true;
        }

        if (!isTrueSpot) {
            return;
        }

        itemsInLiquid.Add(collider.gameObject);

        StartCoroutine(DecreaseLifeform(lifeForm, collider));
    }

    IEnumerator DecreaseLifeform(ILifeform lifeForm, Collider2D collider) {
        // The first damage tick comes a quarter second after entry.
        yield return new WaitForSeconds(0.25f);

        var colliderTr = collider.transform;
        var allowOverlapVal = false;

        while (true) {
            
            // The exit check is skipped on the first pass. After that, the coroutine stops once
            // the collider's pivot is outside the liquid, and the player's state and animation are
            // restored.
            if (allowOverlapVal && !liquidCollider.OverlapPoint(colliderTr.position)) {
                if (collider.CompareTag("Player")) {
                    Helpers.GetUIManager().gameState = GameStates.InGame;
                    collider.GetComponent<Animator>().SetInteger("nonControlAnimation", 0);
                }
                break;
            }
            
            

            if (collider.CompareTag("Player")) {
                // These are set again on every tick, so anything else that changes gameState
                // meanwhile is overwritten while the player is in the liquid.
                Helpers.GetUIManager().gameState = GameStates.MoveDisabled;
                collider.GetComponent<Animator>().SetInteger("nonControlAnimation", 1);
                collider.GetComponent<MainCharacterController>().disabledGameplay = false;
                
            }

            // Ticks come every 0.5 seconds. If the lifeform applies the modifier unchanged, 100
            // life points with the default injury of 34 go 66, 32, then 0 on the third tick. On
            // death the loop ends without restoring the player's state.
            var lifePoints = lifeForm.SetLifePoints(-injury, DamageType.Drown);

            allowOverlapVal = true;
            
            if (lifePoints <= 0) {
                break;
            }

            yield return new WaitForSeconds(0.5f);            
        }

        // Removing the entry lets the same object start a new damage cycle if it enters again.
        for (int i =  itemsInLiquid.Count - 1; i >= 0; i--) {
            if (itemsInLiquid[i] == collider.gameObject) {
                itemsInLiquid.RemoveAt(i);
            }
        }
    }

    void Update() {
        positionPoint = Helpers.GetPointOnScreen();

        var isActive = false;

        // The hex device is disabled whenever a 23-unit line down from the on-screen point hits a
        // collider tagged DeathLiquid on the level layers.
        foreach (RaycastHit2D hit in Physics2D.LinecastAll(positionPoint, new Vector2(positionPoint.x, positionPoint.y - 23), levelOnly)) {
            if (hit.collider != null && hit.collider.CompareTag("DeathLiquid")) {
                isActive = true;
                break;
            }

        }

        device.hexDisabled = isActive;

        // The sound sits on the liquid's top edge at the player's x, clamped to the liquid's
        // width, so it follows the player along the surface.
        sound.transform.position = new Vector3(Mathf.Clamp(GlobalControl.gcInstance.player.transform.position.x, GetComponent<Renderer>().bounds.min.x, GetComponent<Renderer>().bounds.max.x), GetComponent<Renderer>().bounds.max.y);
    }
}
