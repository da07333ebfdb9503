/*
 * Plays a two-part particle explosion with distance-attenuated sound and deactivates itself when
 * both systems finish. The interface methods setGrounded and assignFollowObject do nothing here.
 */
using UnityEngine;
using CustomLibrary;

public class FXExplodeManager : MonoBehaviour, IFx {

	public ParticleSystem FXCracked;
	public ParticleSystem FXDust;

	public float width;
	public float height;


    public AudioClip sound;

	void OnEnable () {
		
		FXCracked.gameObject.SetActive(true);
		FXDust.gameObject.SetActive(true);

		FXCracked.Play();
		FXDust.Play();

        // Silent at 700 or more units from the character and full volume at zero distance.
        var volume = Mathf.Clamp(700 - Vector2.Distance(transform.position, Helpers.GetCharacter().transform.position), 0, 700) / 700;
        if (volume > 0) {
            GetComponent<AudioSource>().PlayOneShot(sound, volume);
        }
        
	}
    
    void Update() {
		if (!FXCracked.IsAlive() && !FXDust.IsAlive()) {
			gameObject.SetActive(false);
		}
    }

	public void setGrounded() {
	}

	public void assignFollowObject(Transform follow) {

	}
}
