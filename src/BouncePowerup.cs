/*
 * Bounce power-up: each matter unit gets a child trigger with a PointEffector2D that pushes
 * movable bodies away. While the unit lives, it turns back any projectile within 40 units and
 * spawns a spark where the projectile is deflected.
 */
using System;
using UnityEngine;
using CustomLibrary;

[CreateAssetMenu(fileName = "BouncePowerUp", menuName = "Power-ups/Bounce", order = 2)]
public class BouncePowerup : AbstractPowerup {
	public LayerMask whatIsMovable;

	/// <summary>
	/// The asset is shared by all units, so this holds only the most recently created effect
	/// object.
	/// </summary>
	private GameObject _awayGObject;

	public override void OnMatterCreate(MatterUnitEnvController matterUnit) {
		base.OnMatterCreate(matterUnit);
		_awayGObject = new GameObject("awayEffect");
		// Parented under extras so that the base decay hook destroys it along with the unit's
		// other attachments.
		_awayGObject.transform.parent = matterUnit.extras;
		_awayGObject.transform.localPosition = Vector3.zero;

		CircleCollider2D auxPhysics = _awayGObject.AddComponent(typeof(CircleCollider2D)) as CircleCollider2D;
		auxPhysics.isTrigger = true;
		auxPhysics.radius = 40;
		auxPhysics.usedByEffector = true;
		PointEffector2D pointEffector = _awayGObject.AddComponent(typeof(PointEffector2D)) as PointEffector2D;
		pointEffector.colliderMask = whatIsMovable;
		// A positive magnitude makes the effector push colliders in whatIsMovable outward from the
		// unit.
		pointEffector.forceMagnitude = 1000;
	}

	public override void OnMatterLifeTime(MatterUnitEnvController matterUnit) {
		Collider2D[] hit = Physics2D.OverlapCircleAll(matterUnit.transform.position, 40f,
			LayerMask.GetMask("Default"));
		foreach (Collider2D collider in hit) {
			if (collider.CompareTag("Projectile")) {
				FXManager fxManager = Helpers.GetFXManager();
				GameObject fx = fxManager.InstantiateFX((int)FXIndex.Spark, collider.transform.position + collider.transform.right * 25);
				Vector3 rotation = collider.transform.rotation.eulerAngles;
				fx.transform.rotation = Quaternion.Euler(new Vector3(rotation.x, rotation.y, rotation.z + 90));
				// Projectiles travel along their local right axis, as LaserBeamController does, so
				// a half-turn sends them back. The integer Random.Range adds between -5 and 4
				// degrees of scatter.
				collider.transform.Rotate(0, 0, 180 + UnityEngine.Random.Range(-5, 5));
			}
		}
	}
}
