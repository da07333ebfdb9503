/*
 * Each in-game frame, aims the arm at the pointer. It folds the pointer angle onto one side and
 * flips the character when the pointer crosses to the other side. It stretches the aim line from
 * the device glow to the pointer and colors it by whether matter can be placed.
 */
using UnityEngine;
using CustomLibrary;

public class ArmAimController : MonoBehaviour {
	public GameObject playerObject;
	public Transform deviceGlow;
	public GameObject aimLine;
	[HideInInspector] public bool flipped;

	MainCharacterController charController;
	HexMatterDeviceController device;
	Animator anim;
	
	LineRenderer line;
	Material lineMat;
	
	void Start () {
		// The prefab field is replaced by its live instance, and the line renderer is read from
		// that instance.
		aimLine = Instantiate(aimLine);
		charController = playerObject.GetComponent<MainCharacterController>();
		device = playerObject.GetComponent<HexMatterDeviceController>();
		anim = GetComponent<Animator>();
		line = aimLine.GetComponent<LineRenderer>();
		lineMat = line.material;
	}
		
	void Update () {
		if (Helpers.GetUIManager().gameState != GameStates.InGame){
			return;
		}
		Vector2 destPoint = Helpers.GetPointOnScreen();
		Vector2 my_pos = transform.position;
		Vector2 diferencia = destPoint - my_pos;

		float angle;
		angle = Vector2.Angle(Vector2.right, diferencia);
		// Vector2.Angle gives 0 to 180 measured from the right, so above 90 the pointer is on the
		// left. For example, 135 folds to 45 and the character flips once, with the flipped flag
		// tracking the current facing.
		if (angle > 90){
			angle = 180 - angle;
			if (!flipped){
				charController.Flip();
				flipped = true;
			}
		}else if (flipped){
			charController.Flip();
			flipped = false;
		}
		
		line.SetPosition(0, deviceGlow.position);
		line.SetPosition(1, destPoint);
		if (device.matterEnabled) {
			lineMat.SetColor("_Color", GlobalControl.gcInstance.savedPlayerData.currentPowerup.powerupColor);	
		}else{
			lineMat.SetColor("_Color", new Color(1, 0, 0, 0.001f));    
		}
		// The sign comes from the vertical offset, so the 135 example above gives 45, and the same
		// angle below the arm gives -45.
		anim.SetFloat("armAngle", diferencia.y < 0 ? -angle : angle);
		
	}
}
