/*
 * Holds one string value on a game object, set in the Inspector or by code.
 */
using UnityEngine;

public class UIStringParameter : MonoBehaviour
{
	public string value;
}
