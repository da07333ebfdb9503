/*
 * Moves a 2D character. Each frame it looks for solid ground colliders in a circle around
 * groundCheck, reads the "Horizontal" and "TrueJump" axes, and can apply a jump impulse. Each
 * physics step sets the horizontal velocity from the last horizontal value read in Update.
 * TakeCamera gives a camera the current position.
 */
using UnityEngine;

public class TestCharacter : MonoBehaviour, iCameraGuest
{
    public JumpMetrics metrics;

    public float maxSpeed = 250f;
    public int maxJumpForce = 90;

    public float movementFactor = 1f;

    public float groundRadius = 8.5f;

    public Transform groundCheck;
    public LayerMask whatIsGround;

    private Collider2D[] collidersInGround;
    private float horizontalMove;
    private float verticalMove;

    private bool grounded;

    private Rigidbody2D rb;

    private float prevVerticalMove;
    private float assignedVerticalMove;

    private float verticalMoveDiff;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    
    private void FixedUpdate()
    {
        if(grounded == true)
        {
            verticalMove = Input.GetAxis("TrueJump");
            rb.velocity = new Vector2((horizontalMove * maxSpeed * movementFactor), rb.velocity.y);
        }
        else
        {
            rb.velocity = new Vector2((horizontalMove * maxSpeed * movementFactor), rb.velocity.y);
        }
    }
    
    private void Update()
    {
        grounded = false;

        collidersInGround = Physics2D.OverlapCircleAll(groundCheck.position, groundRadius, whatIsGround);
        for(int i = 0; i < collidersInGround.Length; i++)
        {
            // Trigger colliders are skipped, so only solid overlaps count as ground.
            if(collidersInGround[i].isTrigger == false)
            {
                grounded = true;
                break;
            }
        }
        


        
        verticalMove = Input.GetAxis("TrueJump");

        metrics.AssignMetric(verticalMove * 152);

        horizontalMove = Input.GetAxis("Horizontal");

        Debug.Log($"Vertical: {verticalMove.ToString()}");


        if(grounded == true)
        {
            // A jump fires when the axis reaches 1, or on release, when it drops to 0 after a
            // positive value.
            if ((verticalMove == 0 && prevVerticalMove > 0) || (verticalMove == 1))
            {

                // On release the previous value is used, clamped to 0.7–1. For example, 0.4 gives
                // an impulse of 90 × 0.7 = 63, times movementFactor.
                assignedVerticalMove = Mathf.Clamp((verticalMove == 1) ? verticalMove : prevVerticalMove, 0.7f, 1);



                // Clearing vertical velocity first makes the impulse alone set the jump height.
                rb.velocity = new Vector2(rb.velocity.x, 0);

                Debug.Log($"Vertical force: {assignedVerticalMove.ToString()}");
                rb.AddForce(Vector2.up * (maxJumpForce * assignedVerticalMove) * movementFactor, ForceMode2D.Impulse);

                grounded = false;
            }
        }
        
        // Kept so the next frame can detect a release.
        prevVerticalMove = verticalMove;
    }



    public Vector2 TakeCamera()
    {
        return new Vector2(transform.position.x, transform.position.y);
    }


    private void OnDrawGizmos()
    {
        
    }

}
