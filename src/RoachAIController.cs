/*
 * Crawls a roach along surfaces, probing them with three short line casts from a front point and a
 * back point. While its body is dynamic, it counts physics steps that have any contact and turns
 * kinematic after 60. While kinematic, it walks along its local left axis. It rotates clockwise
 * when blocked ahead and counterclockwise when the ground ahead drops away. It falls back to
 * dynamic after 60 consecutive steps with nothing detected.
 */
using UnityEngine;
using CustomLibrary;

public class RoachAIController : MonoBehaviour {

	public float detectionRadius = 14;
	public float speed = 2;
	public float rotation = 15;

	public Transform frontPoint;
	public Transform backPoint;
	public LayerMask whatIsGround;

	private Animator anim;
	private MainCharacterController player;

	private Rigidbody2D rb;

	/// <summary>
	/// 0 walks straight, 1 turns clockwise and 2 turns counterclockwise.
	/// </summary>
	private int rotationState;
	private int aheadAngleTarget;
	private int aheadAngleCount;

	/// <summary>
	/// Step counter shared by both body modes and reset whenever the mode changes.
	/// </summary>
	private float floatingCount;

	private void Start() {
		player = Helpers.GetCharacter();
		anim = GetComponent<Animator>();
		rb = GetComponent<Rigidbody2D>();
	}

	private void FixedUpdate() {
		Debug.Log("--------------------------------------------------------------------");
		// The ahead probe reaches 0.1 along the local left, which is the walking direction; the
		// two down probes reach 0.4 below their points.
		RaycastHit2D hitFront = Physics2D.Linecast(frontPoint.position,
			frontPoint.position + transform.rotation * Vector3.left * 0.1f, whatIsGround);
		RaycastHit2D hitDown = Physics2D.Linecast(frontPoint.position,
			frontPoint.position + transform.rotation * Vector3.down * 0.4f, whatIsGround);
		RaycastHit2D hitBackDown = Physics2D.Linecast(backPoint.position,
			backPoint.position + transform.rotation * Vector3.down * 0.4f, whatIsGround);

		bool somethingAhead = hitFront.collider != null;

		Vector3 aheadV = frontPoint.position - (Vector3) hitDown.point;
		// Absolute angle of the line from the ground hit to the front point; a flat or upright
		// surface gives about 0, 90 or 180. Without a hit, the point is zero, so the angle only
		// matters when somethingBelow is true.
		int aheadAngle = (int) Mathf.Abs(Mathf.Atan2(aheadV.y, aheadV.x) * Mathf.Rad2Deg);

		bool somethingBelow = hitDown.collider != null;
		// Accepts angles within 3 degrees of those values; for example, 88 counts as good but 85
		// does not.
		bool goodPointBelow = somethingBelow &&
		                      (ErrorRange(90, aheadAngle) || ErrorRange(0, aheadAngle) ||
		                       ErrorRange(180, aheadAngle));

		Vector3 aheadVBack = backPoint.position - (Vector3) hitBackDown.point;
		int aheadAngleBack = (int) Mathf.Abs(Mathf.Atan2(aheadVBack.y, aheadVBack.x) * Mathf.Rad2Deg);

		bool somethingBackBelow = hitBackDown.collider != null;
		bool goodPointBackBelow = somethingBackBelow &&
		                          (ErrorRange(90, aheadAngleBack) || ErrorRange(0, aheadAngleBack) ||
		                           ErrorRange(180, aheadAngleBack));

		Debug.Log("somethingAhead:\t" + somethingAhead + ", " + hitFront.collider);
		Debug.Log("somethingBelow:\t" + somethingBelow + ", " + hitDown.collider + ", " + aheadAngle);
		Debug.Log("somethingBackBelow:\t" + somethingBackBelow + ", " + hitBackDown.collider + ", " + aheadAngleBack);

		if (!rb.isKinematic) {
			if (somethingAhead | somethingBelow | somethingBackBelow) {
				// Not reset on steps without contact, so steps with contact accumulate across gaps
				// until they reach 60.
				floatingCount++;
				if (floatingCount >= 60) {
					rb.isKinematic = true;
					floatingCount = 0;
				}
			}
		}
		else {
			// Reaching 60 here needs consecutive steps with nothing detected, because any contact
			// resets the count.
			if (!somethingAhead & !somethingBelow & !somethingBackBelow)
				floatingCount++;
			else
				floatingCount = 0;
			if (floatingCount >= 60) {
				rb.isKinematic = false;
				floatingCount = 0;
				rotationState = 0;
			}
			else {
				if (rotationState == 0) {
					if (somethingAhead) {
						rotationState = 1;
					}
					else if (!goodPointBelow) {
						rotationState = 2;
					}
				}
				else if (rotationState == 1) {
					Debug.Log("clockwise");
					// Stops turning once the front is clear and either down probe sits on a good
					// surface.
					if (!somethingAhead & (goodPointBelow | goodPointBackBelow)) {
						rotationState = 0;
					}
					else {
						transform.Rotate(0, 0, -rotation);
					}
				}
				else if (rotationState == 2) {
					Debug.Log("counterclockwise");
					if (goodPointBelow) {
						rotationState = 0;
					}
					else {
						// Turns at 75% of the clockwise rate; for example, 11.25 degrees per step
						// when rotation is 15.
						transform.Rotate(0, 0, rotation * 0.75f);
					}
				}

				Vector2 target = transform.position + transform.rotation * Vector2.left * 2;
				// Inside FixedUpdate, Time.deltaTime equals the fixed step, so each physics step
				// moves the roach speed times the step toward a point 2 units ahead.
				transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
			}
		}

		anim.SetFloat("speed", 1);
	}

	/// <summary>
	/// Inclusive window of plus or minus 3 around desired.
	/// </summary>
	private bool ErrorRange(int desired, float value) {
		return value >= desired - 3 && value <= desired + 3;
	}

	private void OnDrawGizmos() { }
}
