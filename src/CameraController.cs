/*
 * Follows the character, or a transform set through ChangeCameraHandler, with a smoothed 2D camera
 * that stops its view at limit colliders. Start sizes a view box from the camera frustum at its
 * depth. Each frame in the InGame or MoveDisabled state, four half-box linecasts from the target
 * find limits, and the target is shifted so the view edge rests on any hit. The result is eased in
 * with SmoothDamp, while hit points and hit sides persist between frames for targets surrounded by
 * limits.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using CustomLibrary;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour {
	public float cameraSwing = 0.23f;
	public LayerMask whatIsCameraLimit;
	UIManager _gameUI;
	int camLimitModeY = -1;
	int camLimitModeX = -1;
	Transform currentTransform;

	Vector3 cameraPos, newCameraPos;
	Vector3 camVelocity;
	Vector3 camOutputPos;
	Vector3 camUsedPos;
	Vector2[] camCollisionPoints = new Vector2[4];
	Vector3[] frustumCorners = new Vector3[4];
	Bounds cameraBounds;
	RaycastHit2D camHitLeft, camHitUp, camHitRight, camHitDown;
	bool insideL, insideR, insideU, insideD;
	float camCrouch, zPos;

	/// <summary>
	/// A negative swing restores the swing captured in Start, and a null transform restores the
	/// character. If this is called before Start, the restored swing is still 0.
	/// </summary>
	public void ChangeCameraHandler (Transform assignedTransform = null, float swing = -1){
		cameraSwing = swing >= 0 ? swing : initialCameraSwing; 
		currentTransform = assignedTransform != null ? assignedTransform : Helpers.GetCharacter().transform;		
	}
	float initialCameraSwing;
	void Start (){
		cam = GetComponent<Camera>();
		currentTransform = Helpers.GetCharacter().transform;
		_gameUI = Helpers.GetUIManager();
		zPos = transform.position.z;
		initialCameraSwing = cameraSwing;
		// Frustum corners at the camera's distance from z 0 give the visible world size. Corners 0
		// to 3 span the width and corners 0 to 1 span the height.
		cam.CalculateFrustumCorners(new Rect(0, 0, 1, 1), Mathf.Abs(transform.position.z), Camera.MonoOrStereoscopicEye.Mono, frustumCorners);
		cameraBounds = new Bounds(transform.position,  new Vector2 (Vector3.Distance(frustumCorners[0], frustumCorners[3]),  Vector3.Distance(frustumCorners[0], frustumCorners[1]) ));
		AnalyticsEvent.LevelStart(SceneManager.GetActiveScene().name);
	}
	
	iCameraGuest guest;
	Camera cam;
	void Update(){

		guest = currentTransform.GetComponent<iCameraGuest>();
		// A target that implements iCameraGuest supplies its own focus point instead of its
		// position.
		camUsedPos = guest != null ? (Vector3)guest.TakeCamera() : currentTransform.position;

		if(_gameUI.gameState == GameStates.InGame || _gameUI.gameState == GameStates.MoveDisabled){
			newCameraPos = cameraBounds.extents;
			camHitLeft = Physics2D.Linecast(camUsedPos, camUsedPos + cameraBounds.extents.x * Vector3.left, whatIsCameraLimit);
			camHitRight = Physics2D.Linecast(camUsedPos, camUsedPos + cameraBounds.extents.x * Vector3.right, whatIsCameraLimit);
			camHitUp = Physics2D.Linecast(camUsedPos, camUsedPos + cameraBounds.extents.y * Vector3.up, whatIsCameraLimit);
			camHitDown = Physics2D.Linecast(camUsedPos, camUsedPos + cameraBounds.extents.y * Vector3.down, whatIsCameraLimit);
			insideL = camHitLeft.collider != null;
			insideR = camHitRight.collider != null;
			insideU = camHitUp.collider != null;
			insideD = camHitDown.collider != null;

			// Too narrow level (stuck in a point)
			if(insideL && insideR && insideU && insideD && (camLimitModeX > 0 || camLimitModeY > 0)){
				newCameraPos.x = camLimitModeX == 1 ? camCollisionPoints[0].x + newCameraPos.x : newCameraPos.x;
				newCameraPos.x = camLimitModeX == 2 ? camCollisionPoints[1].x - newCameraPos.x : newCameraPos.x;
				newCameraPos.y = camLimitModeY == 3 ? camCollisionPoints[2].y - newCameraPos.y : newCameraPos.y;
				newCameraPos.y = camLimitModeY == 4 ? camCollisionPoints[3].y + newCameraPos.y : newCameraPos.y;
				camOutputPos = new Vector3((camLimitModeX == 1 || camLimitModeX == 2)  ? newCameraPos.x : camUsedPos.x, (camLimitModeY == 3 || camLimitModeY == 4) ? newCameraPos.y : camUsedPos.y, zPos);
			} else if (insideL && insideR){
				throw new System.Exception("Camera is located between 2 horizontal limits that are too close each other, please check limits.");
			} else if(insideU && insideD){
				throw new System.Exception("Camera is located between 2 vertical limits that are too close each other, please check limits.");
	        } else {
				// Modes record which side clamped: X uses 1 for left and 2 for right, Y uses 3 for
				// up and 4 for down, and -1 means none.
				camLimitModeX = insideL ? 1 : -1;
				camLimitModeX = insideR ? 2 : camLimitModeX;
				camLimitModeY = insideU ? 3 : -1;
				camLimitModeY = insideD ? 4 : camLimitModeY;
				// newCameraPos starts at the half extents. Example: a target at x 10 with half
				// width 8 and a left hit at x 5 gives a center of 13, which puts the view's left
				// edge at 5.
				newCameraPos.x = insideL ? camHitLeft.point.x + newCameraPos.x : newCameraPos.x;
				newCameraPos.x = insideR ? camHitRight.point.x - newCameraPos.x : newCameraPos.x;
				newCameraPos.y = insideU ? camHitUp.point.y - newCameraPos.y : newCameraPos.y;
				newCameraPos.y = insideD ? camHitDown.point.y + newCameraPos.y : newCameraPos.y;
				camOutputPos = new Vector3((insideL || insideR) ? newCameraPos.x : camUsedPos.x, (insideU || insideD) ? newCameraPos.y : camUsedPos.y, zPos);
				camCollisionPoints[0] = camHitLeft.point;
				camCollisionPoints[1] = camHitRight.point;
				camCollisionPoints[2] = camHitUp.point;
				camCollisionPoints[3] = camHitDown.point;
	        }
			
			// camVelocity holds each axis's smoothing state across frames, and cameraSwing is the
			// smooth time, so a smaller value follows more tightly.
			transform.position = new Vector3(
				Mathf.SmoothDamp(transform.position.x, camOutputPos.x, ref camVelocity.x, cameraSwing), 
				Mathf.SmoothDamp(transform.position.y, camOutputPos.y, ref camVelocity.y, cameraSwing), 
				zPos);
		}
	}
}
