/*
 * Places the object once, at its parent's position plus the localPosition offset, without applying
 * the parent's rotation or scale.
 */
using UnityEngine;

public class AlwaysAbove : MonoBehaviour {

	public Vector3 localPosition;

	// Use this for initialization
	void Start () {
		transform.position = transform.parent.position + localPosition;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
