/*
 * Moves an object along its local x-axis by a fixed step each physics step and wraps it from past
 * +limit back to -limit. The trail is cleared on the wrap so no line is drawn across. AssignMetric
 * sets its height.
 */
using UnityEngine;

public class JumpMetrics : MonoBehaviour {

    public float limit = 330;

    public float velocity = 20;
    private TrailRenderer trail;
    private Vector3 newPos;
    
    void Start() {

        trail = GetComponent<TrailRenderer>();
        
    }
    
    void FixedUpdate () {
		newPos = transform.localPosition;

        newPos.x += velocity;

        if (newPos.x > limit) {
            // With limit 330 and velocity 20, x goes 320 → 340, which is above 330, so it is reset
            // to -330.
            newPos.x = -limit;
            trail.Clear();
        }

        if (transform.localPosition.x == -limit) {
            trail.Clear();
        }

        transform.localPosition = newPos;
    }

    public void AssignMetric(float value) {
        transform.localPosition = new Vector3(transform.localPosition.x, value, transform.localPosition.z);
    }
}
