/*
 * Runs a turret that, each frame, first shocks every other lifeform within lifeKillRadiusLimit and
 * holds fire while any is present. Otherwise it fires at the player at most rateOfFire times per
 * second, but only while the game is in play, the turret is visible, the line to the player is
 * clear and the aim angle lies within fromAngle to toAngle. Its own life points stay between 0 and
 * the starting value, and reaching 0 destroys it.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using CustomLibrary;

public class StaticTurretController : AbstractVulnerable, ILifeform
{
	public Transform turretRotate;
	public GameObject bullet;
	[Range(0, 100)]
	public float damage = 20f;
	[Range(0, 20)]
	public float rateOfFire = 5f;
	[Range(0, 60)]
	public float lifeKillRadiusLimit = 32f;
	[Range(-360, 360)]
	public float fromAngle = 0f;
	[Range(0, 360)]
	public float toAngle = 360f;
	[SerializeField]
	private float _lifePoints = 150;
	private float _maxLifePoints;
	
	private GameObject player;
	private float rateOfFireTimer;
	private UIManager gameUI;
	private Renderer turretRenderer;
	
	private SpriteRenderer sprite;
	private bool hasLifeAround;
	
	// Use this for initialization
	void Start () {
		gameUI = Helpers.GetUIManager();
		player = GameObject.FindWithTag("Player");
		turretRenderer = GetComponent<Renderer>();
		_maxLifePoints = _lifePoints;
	}
	
	void Update () {
		
		hasLifeAround = false;
		// Each lifeform found loses 40 points per frame. One with a dynamic body gets its velocity
		// zeroed and an upward impulse of 130 with a random sideways share of 0.3 to 1 either way,
		// plus a burn effect. The player's control is re-enabled, then disabled again if its body
		// is dynamic.
		foreach(Collider2D hit in Physics2D.OverlapCircleAll(transform.position, lifeKillRadiusLimit)) {
			if(hit.gameObject != gameObject) {
				ILifeform lifeFormComponent = hit.GetComponent<ILifeform>();
				if(lifeFormComponent != null) {
					hasLifeAround = true;
					if(hit.CompareTag("Player"))
						Helpers.GetUIManager().reEnableGameControl();
					lifeFormComponent.SetLifePoints(-40, CustomLibrary.DamageType.ElectroShock);
					Rigidbody2D rb = hit.GetComponent<Rigidbody2D>();
					if(rb != null && rb.bodyType == RigidbodyType2D.Dynamic) {
						float force = (UnityEngine.Random.value < 0.5? 1: -1) * UnityEngine.Random.Range(0.3f, 1f);
						rb.velocity = Vector3.zero;
						rb.AddForce(new Vector2(force, 1) * 130f, ForceMode2D.Impulse);
						Helpers.GetFXManager().InstantiateFX((int)FXIndex.Burn, hit.transform.position, hit.transform);
						
						if(hit.CompareTag("Player")) {
							hit.GetComponent<Animator>().SetInteger("nonControlAnimation", 2);
							Helpers.GetUIManager().disableGameControl();
						}
						
					}
				}
			}
		}
		
		if(hasLifeAround)
			return;
	
		if (gameUI.gameState != GameStates.InGame || !turretRenderer.isVisible)
			return;

		if(Physics2D.Linecast(transform.position, player.transform.position, LayerMask.GetMask("LevelGeometry")))
			return;
		
		rateOfFireTimer += Time.deltaTime;
		// The timer counts up to the shot interval; for example, a rateOfFire of 5 gives one shot
		// every 0.2 s, and 0 makes the interval infinite.
		if(rateOfFireTimer < 1/rateOfFire)
			return;
		
		Vector3 direction = player.transform.position - turretRotate.position;
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

		// Make the angle only positive
		float actualAngle = (angle < 0)? 360 + angle: angle;

		// Atan2 returns -180 to 180, so -90 becomes 270 before this window check.
		if(actualAngle >= fromAngle && actualAngle <= toAngle) {
			// Cap the value to the required max value
			actualAngle = (actualAngle >= 360? (actualAngle - 360): actualAngle);
			var aimRotation = Quaternion.Euler(0, 0, actualAngle);
			turretRotate.rotation = aimRotation;
		
			// Euler(Vector3.forward) adds a 1 degree turn about z. The turret takes this rotation
			// only long enough to find the spawn point half a unit along its right axis, then
			// returns to the aim.
			Quaternion bulletRotation = aimRotation * Quaternion.Euler(Vector3.forward);
			turretRotate.transform.rotation = bulletRotation;
			
			var spawnPosition = transform.position + turretRotate.transform.right * 0.5f;
			turretRotate.transform.rotation = aimRotation;
			var bulletInstance = Instantiate(bullet, spawnPosition, bulletRotation);
			bulletInstance.GetComponent<LaserBeamController>().damage = damage;
		
			// Spawn the bullet outside 
			bulletInstance.transform.Translate(bulletInstance.GetComponent<SpriteRenderer>().bounds.extents.x, 0, 0);
		
		}
		
		// The timer resets even when the angle falls outside the window, so such a frame still
		// costs a full interval.
		rateOfFireTimer = 0;
	}

public float SetLifePoints(float modifier, DamageType damageType)
	{
		if(_lifePoints <= 0) return 0;
		// Hard linit life points size then apply possible damage factors 
		_lifePoints = Mathf.Clamp(_lifePoints + GetDamageFactor(modifier, damageType), 0, _maxLifePoints);
		if(_lifePoints <= 0)
			KillLifeform();
		return _lifePoints;
	}

	public void KillLifeform(float time = 0)
	{
		Helpers.GetFXManager().InstantiateFX((int)FXIndex.SmallBlue, transform.position);
		turretRenderer.enabled = false;
		Destroy(gameObject);
	}
	
	void OnDrawGizmos()
	{
	}
}
