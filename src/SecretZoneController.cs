using UnityEngine;

public class SecretZoneController : MonoBehaviour
{
    private SpriteRenderer sprite;
    private Color currentColor;
    /// <summary>
    /// Target alpha for the fade, 0.35 while the player is inside.
    /// </summary>
    private float targetAlpha = 1f;

    // Start is called before the first frame update
    void Start()
    {
        sprite = GetComponent<SpriteRenderer>();
    }

    // Late Update is called after every other update
    void LateUpdate()
    {
        currentColor = new Color(sprite.color.r, sprite.color.g,sprite.color.b, targetAlpha);

        // PingPong keeps the blend factor within 0 to 0.06, so each frame closes at most 6% of the
        // gap: from alpha 1 toward 0.35, at most 0.039.
        sprite.color = Color.Lerp(sprite.color,currentColor,Mathf.PingPong(Time.time, 0.06f)); //Slowly alter the opacity of the color
    }

    //Fade secret zones when the player enters them
    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("Player"))
        {
            targetAlpha = 0.35f;
        }
    }

    //Restore secret zones when the player leaves them
    private void OnTriggerExit2D(Collider2D other)
    {
        if(other.CompareTag("Player"))
        {
            targetAlpha = 1f;
        }
    }
}
