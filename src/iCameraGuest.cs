/*
 * Contract for objects that return a Vector2 when taking the camera.
 */
using UnityEngine;


public interface iCameraGuest
{
    Vector2 TakeCamera();
}
