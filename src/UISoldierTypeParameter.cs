/*
 * Holds one soldier type value on a game object, set in the Inspector or by code.
 */
using UnityEngine;

public class UISoldierTypeParameter : MonoBehaviour
{
	public SoldierBaseController.SoldierType value;
}
