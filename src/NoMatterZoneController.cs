/*
 * While the inhibitor is enabled, shortens the life span of every active matter unit inside a
 * radius, finding them again with an overlap test every frame. In the editor outside play mode it
 * only scales the shield to match the radius. DoAction and UndoAction set the inhibitor to the
 * opposite of its starting value or back to it, and play the matching animation trigger.
 */
using UnityEngine;
using Triggers;

[DisallowMultipleComponent]
[ExecuteInEditMode]
public class NoMatterZoneController : AbstractAction
{
    public float newLifeSpan = 0.5f;
    public float radius = 400;
    public bool inhibitorEnabled = true;
    public GameObject hexShield;

    private bool _initialInhibitorEnabled = true;

    public LayerMask whatIsMatter;
    private Animator _anim;
    private Collider2D[] _matterUnits;
    private MatterUnitEnvController _mUnitController;

    void Start()
   { 
       _anim = GetComponent<Animator>();

       _initialInhibitorEnabled = inhibitorEnabled;
       // The shield's light reaches the same radius as the overlap test.
       hexShield.GetComponent<UnityEngine.Experimental.Rendering.Universal.Light2D>().pointLightOuterRadius = radius;
   }
 
    void Update()
   {
       if(Application.isEditor && !Application.isPlaying){
           // Scale is the diameter, so a radius of 400 gives a shield 800 units wide.
           hexShield.transform.localScale = new Vector2(radius * 2, radius * 2);
           return;
       }

       if(inhibitorEnabled){
           _matterUnits = Physics2D.OverlapCircleAll(transform.position, radius, whatIsMatter);
            foreach (Collider2D c in _matterUnits)
            {   
                // Inactive units are skipped, as are hits without a MatterUnitEnvController.
                if(c.gameObject.activeSelf){
                    _mUnitController = c.GetComponent<MatterUnitEnvController>();
                    if(_mUnitController == null) continue;
                    _mUnitController.changeLifeSpan(newLifeSpan, true);
                }

            }
       }
   }

   public override bool DoAction(bool quick = false){
        // Sets the opposite of the starting state rather than toggling, so repeated DoAction calls
        // give the same result.
        inhibitorEnabled = !_initialInhibitorEnabled;
        _anim.SetTrigger(inhibitorEnabled ? "switchEnabled" : "switchDisabled");
        return base.DoAction();
   }

   public override bool UndoAction(){
        inhibitorEnabled = _initialInhibitorEnabled;
        _anim.SetTrigger(inhibitorEnabled ? "switchEnabled" : "switchDisabled");
        return base.UndoAction();
   }

    private void OnDrawGizmos()
    {
        
    }
}
