using UnityEngine;
using CustomLibrary;

public class OverloadZoneController : MonoBehaviour
{
    /// <summary>
    /// The limit that replaces the player's normal maximum while they stand in the zone.
    /// </summary>
    [Range(5, 30)] public int fixedOverload = 10;
    private HexMatterDeviceController device;
    private int initialMax;

    // increase the number of matter units which player can handle
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            // Sets a fixed value rather than adding one, so nested zones do not stack.
            device.maxMatterUnits = fixedOverload;
        }
    }
 
    // decrease the number of matter units which player can handle
    void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            device.maxMatterUnits = initialMax;
        }
    }
 
    // Start is called before the first frame update
    void Start()
    {
        // Stores the player's normal limit at start; if that limit changes later, leaving the zone
        // still restores this stored value.
        device = Helpers.GetCharacter().GetComponent<HexMatterDeviceController>();
        initialMax = device.maxMatterUnits;
    }
 
    // Update is called once per frame
    void Update()
    {
        
    }
}
