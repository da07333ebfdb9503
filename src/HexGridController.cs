/*
 * While in game, shows two cursor markers: one at the raw pointer and one snapped to the hex tile
 * under it. The snapped one is tinted green or red by whether the character's device can place
 * matter. Both hide outside play and when the device's hex snapping is off, and the script does
 * nothing in the editor.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class HexGridController : MonoBehaviour {
	public GameObject hexImage;
	public GameObject hexSprite;
	
	UIManager gameUI;
	HexMatterDeviceController device;

	GameObject _hexImage, _hexSprite;
	SpriteRenderer spRenderer;
	float hexDist, distX, distY;
	Vector3 positionPoint;
		
	public void Start () {
		if(!Application.isPlaying){
			return;
		}	
		gameUI = CustomLibrary.Helpers.GetUIManager();
		device = CustomLibrary.Helpers.GetCharacter().GetComponent<HexMatterDeviceController>();
		_hexImage = Instantiate(hexImage);
		_hexSprite = Instantiate(hexSprite);
		spRenderer = _hexSprite.GetComponent<SpriteRenderer>();
		// A tile size of 48 gives a column step of 36 and a row step of about 41.57, and odd
		// columns are offset by half a row.
		hexDist = 48;
		distX = hexDist * 0.75f;
		distY = Mathf.Sqrt( 3 ) * hexDist / 2;
	}
	
	void Update () {
		if(!Application.isPlaying){
			return;
		}
		if (gameUI.gameState != CustomLibrary.GameStates.InGame){
			_hexImage.SetActive(false);			
			_hexSprite.SetActive(false);
			return;
		}
		positionPoint = CustomLibrary.Helpers.GetPointOnScreen();		
		positionPoint.z = 0;
		// The snapping below mirrors the device's own snapping, so the marker lands where a unit
		// would spawn.
		if(!device.hexDisabled){
			if (!_hexImage.activeSelf){
			  	_hexImage.SetActive(true);
			}
			if (!_hexSprite.activeSelf){
			  _hexSprite.SetActive(true);
			}
			_hexImage.transform.position = positionPoint;
			positionPoint.x += distX / 2;
			positionPoint.y += distY / 2;
			// Example: pointer (50, 10) shifts to (68, 30.78), which is column 1 at x 36. The
			// column is odd, so y rounds to row 1 minus half a row, giving 20.78.
			float tileColumn = Mathf.Floor(positionPoint.x / distX);
			positionPoint.x = tileColumn * distX;

			if ( tileColumn % 2 != 0) {
				positionPoint.y = Mathf.Round(positionPoint.y / distY) * distY - distY/2;
			} else {
				positionPoint.y = Mathf.Floor(positionPoint.y / distY) * distY;
			}
			_hexSprite.transform.position = positionPoint;
		}else {
			if (_hexImage.activeSelf){
				_hexImage.SetActive(false);
			}
			if (_hexSprite.activeSelf){
				_hexSprite.SetActive(false);
			}
			_hexSprite.transform.position = positionPoint;	
		}

		spRenderer.color = device.matterEnabled ? Color.green : Color.red;
	}
	void DrawEditorHexagon(Vector2 center, Color color){}
	
	void OnDrawGizmos(){
	
	}
}
