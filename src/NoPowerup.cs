/*
 * Default power-up: the unit's colour fades from green through yellow to red as it ages, with
 * slight transparency, and its light follows the same colour. At decay start it plays its first
 * audio clip.
 */
using UnityEngine;
using CustomLibrary;

[CreateAssetMenuAttribute(fileName = "DefaultPowerUp", menuName = "Power-ups/Default", order = 1)]
public class NoPowerup : AbstractPowerup {
	private float intensity;

	public override void OnMatterCreate(MatterUnitEnvController matterUnit) {
		base.OnMatterCreate(matterUnit);
		matterUnit.light2D.color = new Color(0f, 1.0f, 0.0f, 0f);
	}

	public override void OnMatterLifeTime(MatterUnitEnvController matterUnit) {
		// For example, at 0.25 of the lifespan red is 0.5 and green is 1; at 0.75 red is 1 and
		// green is 0.5.
		float proportionTime = (matterUnit.age) / matterUnit.lifespan;
		var auxColor = new Color(
			Mathf.Clamp(proportionTime * 2, 0, 1.0f),
			Mathf.Clamp((1.0f - proportionTime) * 2, 0, 1.0f),
			0.0f);
		Color opacity = auxColor; 
		// Alpha falls from 1 to 0.9 over the lifespan.
		opacity.a = 1.0f - (0.1f) * proportionTime;
		matterUnit.matterRenderer.color = opacity;
		matterUnit.light2D.color = auxColor;
	}

	public override void OnMatterDecayInit(MatterUnitEnvController matterUnit) {
		this.ResetAudioSource(matterUnit);
		AudioSource au = matterUnit.GetComponent<AudioSource>();
		// Requires at least one clip in audioClips.
		au.PlayOneShot(this.audioClips[0]);
	}	
}
