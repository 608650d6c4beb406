/*
 * Holds one ammo type value on a game object, set in the Inspector or by code.
 */
using UnityEngine;

public class UIAmmoTypeParameter : MonoBehaviour
{
	public AerialLauncher.AmmoType value;
}
