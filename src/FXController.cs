/*
 * Runs a pooled one-shot effect. On each enable it picks a ground or mid-air animation, starts
 * particles if configured, and plays a random clip whose volume falls off with distance from the
 * character. Update deactivates the object once it is marked for disposal and its audio and
 * particles have finished. Until then it can track a followed transform.
 */
using UnityEngine;
using CustomLibrary;

public class FXController : MonoBehaviour, IFx { 

    public int defaultAnimation = 0;
    public int offFloorAnimation = 0;
    public AudioClip[] sounds;
    public bool useParticleSystem = false;

    //-----------------------

    private Animator _animator;
    private ParticleSystem _particles;
    private bool _grounded = false;
    private AudioSource _audioSource;
    private bool _dispose = false;
    private Transform _follow;

    void Awake() {
        _particles = GetComponent<ParticleSystem>();
        _animator = GetComponent<Animator>();

        _audioSource = GetComponent<AudioSource>();
        // Starts marked as disposed. OnEnable clears the mark for each use.
        _dispose = true;

        if (useParticleSystem && _particles == null) {
            throw new System.Exception("Cannot just enable particles and pretend a particle system will be done for you... duh!");
        }
    }

    void OnEnable() {
        _dispose = false;
        _follow = null;
        if (_animator != null) {
            // A grounded flag set through setGrounded forces the default animation and is cleared
            // after this enable. Otherwise, a solid, non-trigger, non-effector LevelGeometry hit
            // within 0.25 units below also picks the default, and anything else picks the
            // off-floor animation.
            if (offFloorAnimation > 0) {                
                if (_grounded) {
                    _animator.SetInteger("option", defaultAnimation);
                } else {
                    var position = transform.position;
                    RaycastHit2D hit = Physics2D.Linecast(position, position +Vector3.up * -0.25f, LayerMask.GetMask("LevelGeometry"));

                    if (hit.collider != null && !hit.collider.usedByEffector && !hit.collider.isTrigger) {
                        _animator.SetInteger("option", defaultAnimation);
                    } else {
                        _animator.SetInteger("option", offFloorAnimation);
                    }
                }
            } else {
                _animator.SetInteger("option", defaultAnimation);
            }
        }
        _grounded = false;

        if (useParticleSystem) {
            _particles.Play();
        }

        if (_audioSource != null && sounds.Length > 0) {
            // The int Random.Range excludes the maximum, so soundIndex is always a valid index.
            int soundIndex = Random.Range(0, sounds.Length);

            // Volume falls linearly to zero at 700 units from the character. For example, 350
            // units away gives (700-350)/700 = 0.5.
            var volume = Mathf.Clamp(700 - Vector2.Distance(transform.position, Helpers.GetCharacter().transform.position), 0, 700) / 700;
            if (volume > 0) {
                _audioSource.PlayOneShot(sounds[soundIndex], volume);
            }
        }
    }

    void selfDestruct() {
        _dispose = true;
    }    

    void Update() {
        // Deactivation waits until disposal is marked and the audio has stopped, and also until
        // the particle system is no longer alive when there is one.
        if (_dispose && !_audioSource.isPlaying) {
            if (this.gameObject.activeSelf) {
                if (_particles) {
                    if (!_particles.IsAlive()) {
                        this.gameObject.SetActive(false);
                        _follow = null;
                    }
                } else {
                    this.gameObject.SetActive(false);
                    _follow = null;
                }
            }
            
        }        

        if(_follow != null) {
            // The effect tracks the followed transform only while it is active and drops it once
            // it is deactivated.
            if (_follow.gameObject.activeSelf) {
                transform.position = _follow.position;
            } else {
                _follow = null;
            }            
        }
    }

    public void setGrounded() {
        _grounded = true;
    }

    public void assignFollowObject(Transform follow) {
        _follow = follow;
    }
}
