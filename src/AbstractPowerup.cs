/*
 * Shared base for power-up assets: each concrete subclass is a ScriptableObject whose hooks run on
 * matter units at creation, during their life, and at the start and end of decay. On enable it
 * loads its sprite sets from Resources folders named after its runtime type. ImplementPowerup
 * records the asset in the saved player data at the same index it has in GlobalControl's
 * usablePowerups, then sends an analytics event. GetDamageFactor scales incoming damage by a
 * per-type factor set in the inspector.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using CustomLibrary;

#region AbstractPowerup

public abstract class AbstractPowerup : ScriptableObject {
	public Color powerupColor;
	public int order;

	public AudioClip[] audioClips;

	/// <summary>
	/// Keyed by "MatterHUD", "MatterUnitAnim" and "DeviceFlare", and filled in OnEnable.
	/// </summary>
	public Dictionary<string, Sprite[]> spritesMap = new Dictionary<string, Sprite[]>();

	#region Damage Take Factors

	[Range(0, 2)] [SerializeField] private float _explosionDamageTake = 1.0f;

	private float explosionDamageTake => _explosionDamageTake;

	[Range(0, 2)] [SerializeField] private float _shootsDamageTake = 1.0f;

	private float shootsDamageTake => _shootsDamageTake;

	[Range(0, 2)] [SerializeField] private float _crushDamageTake = 1.0f;

	private float crushDamageTake => _crushDamageTake;

	[Range(0, 2)] [SerializeField] private float _fallDamageTake = 1.0f;

	private float fallDamageTake => _fallDamageTake;

	[Range(0, 2)] [SerializeField] private float _meleeDamageTake = 1.0f;

	private float meleeDamageTake => _meleeDamageTake;

	[Range(0, 2)] [SerializeField] private float _drownDamageTake = 1.0f;

	private float drownDamageTake => _drownDamageTake;

	#endregion

	[Range(4, 20)] public float lifeSpan = 12.6f;

	[Range(0, 1000)] public int drawRadius = 350;

	[Range(5, 70)] public int maxMatterUnits = 30;


	/// <summary>
	/// Positive modifiers, which are healing, pass through unscaled; zero or negative ones are
	/// multiplied by the factor for the damage type, and unknown types use 1. Example: a Shoots
	/// modifier of -40 with a shoots factor of 0.5 returns -20.
	/// </summary>
	public float GetDamageFactor(float modifier, DamageType damageType) {
		float factor;
		switch (damageType) {
			case DamageType.Explosion:
				factor = _explosionDamageTake;
				break;
			case DamageType.Shoots:
				factor = _shootsDamageTake;
				break;
			case DamageType.Crush:
				factor = _crushDamageTake;
				break;
			case DamageType.Fall:
				factor = _fallDamageTake;
				break;
			case DamageType.Melee:
				factor = _meleeDamageTake;
				break;
			case DamageType.Drown:
				factor = _drownDamageTake;
				break;
			default:
				factor = 1;
				break;
		}

		return modifier > 0 ? modifier : modifier * factor;
	}

	private void OnEnable() {
		// The runtime type name picks the subfolder, so each subclass needs its own folder under
		// every Resources path below.
		string folder = (this.GetType()).ToString();
		spritesMap.Add("MatterHUD", Resources.LoadAll<Sprite>("MatterHUD/" + folder));
		// Generation, idle and decay frames are joined in that order into one animation array.
		spritesMap.Add(
			"MatterUnitAnim", Resources.LoadAll<Sprite>("MatterGenerate/" + folder)
				.Concat(Resources.LoadAll<Sprite>("MatterIdle/" + folder))
				.Concat(Resources.LoadAll<Sprite>("MatterDecay/" + folder))
				.ToArray());
		spritesMap.Add("DeviceFlare", Resources.LoadAll<Sprite>("DeviceFlare/" + folder));
	}

	public virtual void ImplementPowerup() {
		var usablePowerups = GlobalControl.gcInstance.usablePowerups;

		// enabledPowerups is parallel to usablePowerups, because PlayerData sizes it that way, so
		// the matching index selects both the save slot and the UI slot. If this asset is not in
		// the list, only the analytics event is sent.
		for (var i = 0; i < usablePowerups.Length; i++) {
			if (usablePowerups[i] == this) {
				GlobalControl.gcInstance.savedPlayerData.enabledPowerups[i] = this;
				Helpers.GetUIManager().EnableUIPowerupSlot(i);
				break;
			}
		}

		//analytics data for achieved powerup events
		const string eventName = "achieved_powerup";
		var par = new Dictionary<string, object>();
		par.Add("powerup", this.GetType().Name);
		par.Add("time_elapsed", Time.timeSinceLevelLoad);
		par.Add("level", SceneManager.GetActiveScene().name);
		AnalyticsEvent.Custom(eventName, par);
	}

	#region Matter Events

	public virtual void OnMatterCreate(MatterUnitEnvController matterUnit) {
		Rigidbody2D rigidbody2D = matterUnit.GetComponent<Rigidbody2D>();
		HingeJoint2D joint = matterUnit.GetComponent<HingeJoint2D>();

		// Floating units get 5 more units of lifespan and become dynamic bodies. When the previous
		// unit also floats, the new one is hinged to it with a swing limit of plus or minus 5
		// degrees, which chains consecutive floating units together.
		if (matterUnit.floating) {
			matterUnit.lifespan += 5;
			rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
			if (matterUnit.lastMUnit != null) {
				if (matterUnit.lastMUnit.GetComponent<MatterUnitEnvController>().floating) {
					joint.enabled = true;
					joint.connectedBody = matterUnit.lastMUnit.GetComponent<Rigidbody2D>();
					joint.useLimits = true;
					JointAngleLimits2D ja = joint.limits;
					ja.max = 5;
					ja.min = -5;
					joint.limits = ja;
				}
			}
		}
	}

	public virtual void OnMatterLifeTime(MatterUnitEnvController matterUnit) { }

	/// <summary>
	/// Destroys everything attached under extras, such as the repel effect that BouncePowerup adds;
	/// a subclass that overrides this hook replaces that cleanup.
	/// </summary>
	public virtual void OnMatterDecayInit(MatterUnitEnvController matterUnit) {
		foreach (Transform item in matterUnit.extras) {
			Destroy(item.gameObject);
		}
	}

	public virtual void OnMatterDecayFinished(MatterUnitEnvController matterUnit) { }

	/// <summary>
	/// Returns the unit's AudioSource to a stopped, clip-less, non-looping, full-volume state, so a
	/// following one-shot plays without leftovers.
	/// </summary>
	public void ResetAudioSource(MatterUnitEnvController matterUnit) {
		AudioSource au = matterUnit.GetComponent<AudioSource>();
		au.Stop();
		au.clip = null;
		au.loop = false;
		au.volume = 1;
	}

	#endregion
}
#endregion
