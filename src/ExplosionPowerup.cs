/*
 * Explosion power-up: the unit's light starts as transparent red and becomes fully visible during
 * the unit's life. When decay begins, it spawns an explosion effect, then damages and pushes every
 * lifeform within radius, and takes control away from the player if the player is hit.
 */
using UnityEngine;
using CustomLibrary;

[CreateAssetMenuAttribute(fileName = "ExplosionPowerUp", menuName = "Power-ups/Explosion", order = 1)]
public class ExplosionPowerup : AbstractPowerup {
	public float radius = 120;

	public override void OnMatterCreate(MatterUnitEnvController matterUnit) {
		base.OnMatterCreate(matterUnit);
		matterUnit.light2D.color = new Color(1.0f, 0.1f, 0.0f, 0f);
	}

	public override void OnMatterLifeTime(MatterUnitEnvController matterUnit) {
		matterUnit.light2D.color = new Color(1.0f, 0.1f, 0.0f);
	}

	public override void OnMatterDecayInit(MatterUnitEnvController matterUnit) {
		FXManager fxManager = Helpers.GetFXManager();
		fxManager.InstantiateFX((int)FXIndex.Explosion, matterUnit.transform.position + Vector3.up * 0.25f);

		Collider2D[] hit = Physics2D.OverlapCircleAll(matterUnit.transform.position, radius);
		foreach (Collider2D collider in hit) {
			if (collider.gameObject != matterUnit.gameObject) {
				ILifeform lf = collider.GetComponent<ILifeform>();
				Rigidbody2D rb = collider.GetComponent<Rigidbody2D>();
				if (lf != null) {
					// Damage grows linearly toward the centre: distance 0 gives -100, 90 gives
					// -50, and the edge at the default radius of 120 gives about -33. The value
					// still passes through each lifeform's own damage handling.
					lf.SetLifePoints(Vector2.Distance(collider.transform.position, matterUnit.transform.position) * 100 / 180 - 100, DamageType.Explosion);

					if (rb != null) {
						Vector2 direction = collider.transform.position - matterUnit.transform.position;
						// Normalised so that every hit body receives the same 6000 force magnitude
						// regardless of distance.
						direction /= direction.magnitude;
						rb.AddForce(direction * 6000);
					}

					if (collider.CompareTag("Player")) {
						collider.GetComponent<Animator>().SetInteger("nonControlAnimation", 2);
						Helpers.GetUIManager().disableGameControl();
					}
				}
			}
		}
	}
}
