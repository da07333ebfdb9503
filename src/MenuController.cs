/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using CustomLibrary;

public class MenuController : MonoBehaviour
{	
}
