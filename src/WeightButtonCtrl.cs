/*
 * A pressure-plate trigger whose button is a spring-loaded rigidbody. While the trigger is active,
 * a button that sinks fast enough is locked in place by switching off its spring and making it
 * kinematic. Presses and releases arrive through DoActions and UndoActions, which play the press
 * and release sounds. Under the same perpetual-or-time condition, a release also puts the button
 * back on its spring at its original position.
 */
using UnityEngine;
using Triggers;

[AddComponentMenu("Triggers and actions/Triggers/Weight button trigger")]
public class WeightButtonCtrl : AbstractTrigger
{
    [Header("Trigger settings")]
    public Transform sprintPoint;
    public Collider2D button;
    public AudioClip[] audioClips;

    private Rigidbody2D _rb;
    private SpringJoint2D _spring;
    private Vector3 prevPos, origPos;

    public override void Start()
    {
        _rb = button.GetComponent<Rigidbody2D>();
        _spring = button.GetComponent<SpringJoint2D>();
        prevPos = button.transform.position;
        origPos = button.transform.position;

        base.Start();
    }
    
    private void FixedUpdate(){
        if(perpetual || time >= 1)
        if(actionsEnabled){
            // A drop of more than 0.1 units since the previous physics step locks the button:
            // spring off, kinematic, stopped and upright.
            if((prevPos - button.transform.position).y > 0.1f){
                _spring.enabled = false;
                _rb.bodyType = RigidbodyType2D.Kinematic;
                _rb.velocity = Vector2.zero; 
                button.transform.rotation = Quaternion.identity;
            }
            prevPos = button.transform.position;
        }
    }

    public override void DoActions()
    {
        if(quickMode)
        {
           // Quick mode puts the button straight into its pressed local position without a sound.
           button.transform.localPosition = new Vector3(0, -30, 0);
        }
        else
        {
            GetComponent<AudioSource>().PlayOneShot(audioClips[0]);
        }
        base.DoActions();
    }

    public override void UndoActions()
    {
        base.UndoActions();
        GetComponent<AudioSource>().PlayOneShot(audioClips[1]);
        // The release sound always plays, but the button is reset only under the condition that
        // lets FixedUpdate lock it.
        if(perpetual || time >= 1)
        {
            button.transform.position = origPos;
            _spring.enabled = true;
            _rb.bodyType = RigidbodyType2D.Dynamic; 
        }
    }
}
