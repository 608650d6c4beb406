/*
 * Component holding only a public scaleMultiplier that defaults to 1.
 */
using UnityEngine;

public class WorldPivot : MonoBehaviour {

	public float scaleMultiplier = 1;
}
