/*
 * Moves a projectile along its local right axis each frame and tests a small circle at its tip.
 * The first lifeform found takes shot damage. Contact with any non-trigger collider spawns a hit
 * or spark effect and destroys the projectile.
 */
using UnityEngine;
using CustomLibrary;

public class LaserBeamController : MonoBehaviour {

	[Range(0, 95)]
	public float damage = 40;

	[Range(0, 3000)]
	public int speed = 700;

	public LayerMask whatToHit;

	/// <summary>
	/// Distance from the pivot to the tip, where hits are tested and effects are spawned.
	/// </summary>
	private int endOfBullet = 25;

	private void Update() {
		transform.Translate(speed * Time.deltaTime, 0, 0);
		Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position + transform.right * endOfBullet, 6,
			whatToHit);
		bool collided = false;
		bool hitCharacter = false;
		bool hitLifeform = false;
		foreach (Collider2D col in colliders) {
			// Trigger colliders do not stop the beam; only a solid collider ends it.
			if (!col.isTrigger) {
				collided = true;
			}

			var lf = col.GetComponent<ILifeform>();
			// Only one lifeform per frame takes damage. A lifeform on a trigger collider is
			// damaged again on each later frame the beam overlaps it.
			if (lf != null && !hitLifeform) {
				hitLifeform = true;
				var realUsedDamage = lf.SetLifePoints(-damage, DamageType.Shoots);
				if (col.CompareTag("Player")) {
					hitCharacter = true;
					// A result of zero means nothing was taken, and the player then plays
					// non-control animation 5.
					if (realUsedDamage == 0) {
						col.GetComponent<Animator>().SetInteger("nonControlAnimation", 5);
					}
				}
			}
		}

		if (colliders.Length > 0 & collided) {
			FXManager fxManager = Helpers.GetFXManager();
			GameObject hit = null;
			if (hitCharacter) {
				// Uses the hit effect when the player was struck and a spark for anything else.
				hit = fxManager.InstantiateFX((int)FXIndex.Hit, transform.position + transform.right * endOfBullet);
			} else {
				hit = fxManager.InstantiateFX((int)FXIndex.Spark, transform.position + transform.right * endOfBullet);
			}

			Vector3 rotation = transform.rotation.eulerAngles;
			hit.transform.rotation = Quaternion.Euler(new Vector3(rotation.x, rotation.y, rotation.z + 90));
			Destroy(gameObject);
		}
	}

	private void OnDrawGizmos() { }
}
