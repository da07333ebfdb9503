/*
 * Invulnerable power-up: tints the unit toward hue 0.9, with saturation that grows as the unit
 * ages and a pulsing blend.
 */
using UnityEngine;
using CustomLibrary;

[CreateAssetMenu(fileName = "InvulnerablePowerUp", menuName = "Power-ups/Invulnerable", order = 1)]
public class InvulnerablePowerup : AbstractPowerup {
	public override void OnMatterCreate(MatterUnitEnvController matterUnit) {
		base.OnMatterCreate(matterUnit);
	}

	public override void OnMatterLifeTime(MatterUnitEnvController matterUnit) {
		// Fraction of the lifespan used; for example, age 6 of lifespan 12 gives a saturation of
		// 0.5.
		float time = (matterUnit.age) / matterUnit.lifespan;
		var auxColor = Color.HSVToRGB(0.9f, time, 1);
		matterUnit.matterRenderer.color =
			Color.Lerp(matterUnit.matterRenderer.color, auxColor, Mathf.PingPong(Time.time, 1));
	}
}
