/*
 * Models a destructible object that slowly regenerates until it breaks. Once broken it turns off
 * its collider, hides its sprites and plays a sound and two particle effects.
 */
using UnityEngine;
using CustomLibrary;

public class BreakableController : AbstractVulnerable, ILifeform {

	[SerializeField]
	private float _lifePoints = 200;

	private float _maxLifePoints;

  	public GameObject sprites;

   	public ParticleSystem FXCracked;
	public ParticleSystem FXDust;

	public void OnEnable() {

		// The starting serialized value becomes the cap for both damage clamping and regeneration.
		_maxLifePoints = _lifePoints;

	}

	void Update () {
		
		if (_lifePoints > 0) {
			// Regenerates 16 points per second while alive. At zero the object stays broken.
			_lifePoints += 16f * Time.deltaTime;
			_lifePoints = Mathf.Clamp(_lifePoints, 0, _maxLifePoints);
		}

	}

	public float SetLifePoints(float modifier, DamageType damageType) {

		// After breaking, further hits return 0 and do not run KillLifeform again.
		if (_lifePoints <= 0) return 0;
		_lifePoints = Mathf.Clamp(_lifePoints + GetDamageFactor(modifier, damageType), 0, _maxLifePoints);
		
		if(_lifePoints <= 0) {
            KillLifeform();
        }

		return _lifePoints;
	}

	private void KillLifeform(float time = 0) {

		GetComponent<Collider2D>().enabled = false;
		GetComponent<AudioSource>().Play();
		sprites.SetActive(false);

		FXCracked.Play();
		FXDust.Play();

	}

}
