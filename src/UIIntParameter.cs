/*
 * Holds one integer value on a game object, set in the Inspector or by code.
 */
using UnityEngine;

public class UIIntParameter : MonoBehaviour
{
	public int value;
}
