/*
 * Runs the player's matter device. Each frame it checks for a clear line to the pointer, snaps the
 * pointer to a hex tile, and sets matterEnabled, which the aim and grid scripts read. Left input
 * takes a unit from a pool, built in Start and grown on powerup change, and chains it to the
 * previous unit, while right input shortens an existing unit's life. matterCount drives the
 * overload overlay, and once it exceeds the maximum it kills the player a single time.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomLibrary;
using System;

public class HexMatterDeviceController : MonoBehaviour {
	public GameObject matterUnit;
	public LayerMask spawmCollisionLayerMask;
	public LayerMask aimCollisionLayerMask;
	public Animator flareAnim;

	[HideInInspector] public bool matterEnabled;
	[HideInInspector] public int matterCount;
	public bool hexDisabled;
	[Range(0f, 1000f)] public int drawRadius;
	[RangeAttribute(5, 70)] public int maxMatterUnits;
	[Range(0f, 100f)] public int minPlayerDistance = 14;
	

	public AudioClip[] audioClips;

	float hexDist, distX, distY;
	float overlayIntensity;
	float overlayFactor = 1f;
	bool playerKilled;
	List<GameObject> matterPool;
	Transform lastMUnit;

	UnityEngine.UI.Image overloadSignOverlay;
	Color overloadSignColor;
	Sprite[] flareAnimSprites;
	SpriteRenderer flareRenderer;
	GameObject unitsGroup;
	UIManager ui;
	AudioSource _audioSource;

	void Start () {
		unitsGroup = new GameObject();
		unitsGroup.name = "Matter units";
		ui = CustomLibrary.Helpers.GetUIManager();
		hexDist = 48;
		distX = hexDist * 0.75f;
		distY = Mathf.Sqrt( 3 ) * hexDist / 2;
		overloadSignOverlay = ui.HUD_overload;
		maxMatterUnits = GlobalControl.gcInstance.savedPlayerData.currentPowerup.maxMatterUnits;
		matterPool = new List<GameObject>();
		// Creates maxMatterUnits + 1 pooled units, for example 11 for a maximum of 10, all
		// parented under one group object.
		for (int i = 0; i <= maxMatterUnits; i++){
			InitMatterUnit(i);
		}
		drawRadius = CustomLibrary.Helpers.GetCurrentPowerup().drawRadius;
		flareRenderer = flareAnim.GetComponent<SpriteRenderer>();
		GlobalControl.gcInstance.savedPlayerData.currentPowerup.spritesMap.TryGetValue("DeviceFlare", out flareAnimSprites);
		powerUpName = CustomLibrary.Helpers.GetCurrentPowerup().GetType().ToString();
		_audioSource = GetComponents<AudioSource>()[0];
	}
	void InitMatterUnit(int i){
		GameObject newUnit = Instantiate(matterUnit);
		newUnit.transform.parent = unitsGroup.transform;
		newUnit.GetComponent<MatterUnitEnvController>().device = this;
		newUnit.name = "matterUnit" + i;
		matterPool.Add(newUnit);
	}
	void FixedUpdate() {
		// playerKilled makes the explosion, knockback and lethal damage happen only once. The
		// impulse's x is -1, 0 or 1, because the integer Range excludes 2.
		if (matterCount > maxMatterUnits){
			overloadSignColor.a = 0; 
			if(!playerKilled){
				Helpers.GetFXManager().InstantiateFX((int)FXIndex.Explosion, transform.position + Vector3.up * 0.25f);
				GetComponent<Rigidbody2D>()
					.AddForce(new Vector2(UnityEngine.Random.Range(-1, 2),1) * 110, ForceMode2D.Impulse);
				Helpers.GetCharacter().SetLifePoints(-1000, DamageType.Explosion);
				ui.disableGameControl();
				playerKilled = true;
			}			
		}
	}
	Vector2 positionPoint;
	string powerUpName;
	void Update () {
	  	positionPoint = Helpers.GetPointOnScreen();		
		var aimHits = Physics2D.LinecastAll(transform.position, positionPoint, aimCollisionLayerMask);
		
		bool aimClear = true;
		foreach (var hit in aimHits) {
			// Trigger colliders and MatterTrans-tagged colliders don't block the aim, but the
			// first other hit does.
			if(!hit.collider.CompareTag("MatterTrans") && !hit.collider.isTrigger){
				aimClear = false;
				break;
			}
		}
		if( aimClear ) {
			if(!hexDisabled){
				positionPoint.x += distX / 2;
				positionPoint.y += distY / 2;
				float tileColumn = Mathf.Floor(positionPoint.x / distX);
				positionPoint.x = tileColumn * distX;

				if ( tileColumn % 2 != 0) {
					positionPoint.y = Mathf.Round(positionPoint.y / distY) * distY - distY/2;
				} else {
					positionPoint.y = Mathf.Floor(positionPoint.y / distY) * distY;
				}
			}
			// A collider on the spawn mask at the snapped point blocks placement.
			matterEnabled = !Physics2D.Raycast(positionPoint, Vector3.back, Mathf.Infinity, spawmCollisionLayerMask);
		} else{
			matterEnabled = false;
		}
		if (MatterInputManager.IsThereInput(MatterInputManager.MatterInputType.Right)) {
	   		// Uses the snapped point when snapping ran, so the shortened unit is the one in that
	   		// tile. Only the first MatterUnit-tagged collider found is affected.
	   		Collider2D[] pointOverlaps = Physics2D.OverlapPointAll(positionPoint);
			foreach (var hit in pointOverlaps) {
				if(hit.CompareTag("MatterUnit")){
					hit.GetComponent<MatterUnitEnvController>().changeLifeSpan(0.05f);
					break;
				}
			}
		}
		if (matterEnabled && MatterInputManager.IsThereInput(MatterInputManager.MatterInputType.Left)) {
			flareAnim.SetTrigger("shootMatter");
			_audioSource.Stop();
			_audioSource.PlayOneShot(audioClips[0]);
			SpawnMatter(positionPoint);
		}
		if (matterCount > 0){
			// The overlay starts only past 40% of the maximum. For example, 6 of 10 units gives
			// 0.6 - 0.4 = 0.2 target alpha, which is eased in below.
			overlayIntensity = overlayFactor / maxMatterUnits * matterCount - 0.4f;
			if (overlayIntensity < 0  ){
				overlayIntensity = 0;
			}
		}else {
			overlayIntensity = 0;
		}
		overloadSignColor = overloadSignOverlay.color; 
		overloadSignColor.a = Mathf.Lerp(overloadSignOverlay.color.a, overlayIntensity, 1.4f * Time.deltaTime);	
		overloadSignOverlay.color = overloadSignColor;	
	}
	bool powerUpChanged = true;
	void LateUpdate(){
		if(flareRenderer.sprite != null){
			// Comparing powerup type names detects a switch. powerUpChanged starts true so the
			// first frame with a sprite loads the flare set.
			if (powerUpName != CustomLibrary.Helpers.GetCurrentPowerup().GetType().ToString()){
				powerUpChanged = true;
			}
			powerUpName = CustomLibrary.Helpers.GetCurrentPowerup().GetType().ToString();
			if(powerUpChanged){
				CustomLibrary.Helpers.GetCurrentPowerup().spritesMap.TryGetValue("DeviceFlare", out flareAnimSprites);
				powerUpChanged = false;
			}
			string spriteName = flareRenderer.sprite.name;
			// The animator sets a sprite, and this swaps in the sprite with the same name from the
			// current powerup's set.
			Sprite sp = Array.Find(flareAnimSprites, item => item.name == spriteName);
			if(sp){
				flareRenderer.sprite = sp;
			}
		}
	}

	GameObject GetMatterUnit(Vector3 position, Quaternion rotation) {
		GameObject newUnit = null;
		MatterUnitEnvController unitEnv = null;
		// Takes the first inactive pooled unit and returns null when every unit is active.
		// SpawnMatter then spawns nothing.
		for (int i = 0; i < matterPool.Count; i++) {
			if(!matterPool[i].activeInHierarchy) {
				newUnit = matterPool[i];
				newUnit.transform.position = position;
				newUnit.transform.rotation = rotation;
				unitEnv = newUnit.GetComponent<MatterUnitEnvController>();
				unitEnv.currentPowerup = CustomLibrary.Helpers.GetCurrentPowerup();
				// The lifespan is a random value around the powerup's lifeSpan, within two either
				// side, cast to int.
				unitEnv.lifespan = (int)UnityEngine.Random.Range(unitEnv.currentPowerup.lifeSpan - 2, unitEnv.currentPowerup.lifeSpan + 2);
				newUnit.SetActive(true);
				break;
			}
		}
		return newUnit;
	}

	public void ChangePowerup(int index){
		int currentMax = GlobalControl.gcInstance.savedPlayerData.currentPowerup.maxMatterUnits;
		GlobalControl.gcInstance.savedPlayerData.currentPowerup = GlobalControl.gcInstance.savedPlayerData.enabledPowerups[index];
		maxMatterUnits = GlobalControl.gcInstance.savedPlayerData.currentPowerup.maxMatterUnits;		
		int diff = maxMatterUnits - currentMax;
		// Grows the pool by the rise in the maximum, and only while it holds fewer units than the
		// new maximum. It never shrinks when the maximum drops.
		if(diff > 0 && matterPool.Count < maxMatterUnits){
			for(int i =0; i < diff ; i++){
				InitMatterUnit(i);
			}	
		}
		
	}
	void SpawnMatter(Vector2 position, float angle = 1000) {
		GameObject matter = GetMatterUnit(position, Quaternion.identity);
		if (matter == null) return;
		MatterUnitEnvController matterController = matter.GetComponent<MatterUnitEnvController>();
		
		Transform pLastMUnit = lastMUnit;
		lastMUnit = matter.transform;
		// Each previous unit points forward to the new one, but the new one points back only
		// within one tile, 48 units. A neighbouring tile at about 41.6 links back, while a unit
		// two columns away at 72 does not.
		if (pLastMUnit != null){
			pLastMUnit.GetComponent<MatterUnitEnvController>().nextMUnit = lastMUnit;
			Vector2 pLast = pLastMUnit.position;
			Vector2 last = matter.transform.position;
			float distanceUnits = Vector2.Distance(pLast, last);
			if((int)distanceUnits <= hexDist){
				matterController.lastMUnit = pLastMUnit;
			}
		}
		matterController.BeginMatterLife();
	}
	void OnDrawGizmos(){
		
	}
}
