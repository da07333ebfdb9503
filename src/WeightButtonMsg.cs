/*
 * Passes the weight button's own collider entering or leaving this trigger to its controller as
 * DoActions and UndoActions; other colliders are ignored.
 */
using UnityEngine;

public class WeightButtonMsg : MonoBehaviour
{
    public WeightButtonCtrl buttonCtrl;

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col == buttonCtrl.button)
        {
            buttonCtrl.DoActions();
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col == buttonCtrl.button)
        {
            buttonCtrl.UndoActions();
        }
    }
}
