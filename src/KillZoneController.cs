/*
 * Deals a large crushing hit to anything with an ILifeform component that enters this trigger.
 */
using UnityEngine;
using CustomLibrary;

public class KillZoneController : MonoBehaviour
{
    [Range(-1000,-10)]
    private int wound = -10000;

    private void OnTriggerEnter2D(Collider2D other)
    {
        ILifeform target = other.GetComponent<ILifeform>();
        if (target != null)
        {
            target.SetLifePoints(wound, CustomLibrary.DamageType.Crush);
        }
    }
}
