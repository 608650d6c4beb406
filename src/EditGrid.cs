/*
 * Lays out a 22 by 16 field of grid tiles 8 units apart. It keeps the field under the camera by
 * snapping its position to the nearest multiple of 8.
 */
using UnityEngine;

public class EditGrid : MonoBehaviour {

	public GameObject gridPrefab;
	public GameObject linePrefab;
	public GameObject thickLinePrefab;
	public Camera cameraToFollow;

	// Use this for initialization
	void Start () {
		for (int x = -11; x < 11; x++) {
			for (int y = -8; y < 8; y++) {
				GameObject go = Instantiate(gridPrefab);
				go.SetActive(true);
				go.transform.parent = this.transform;
				go.transform.localPosition += new Vector3(x*8-2, y*8, 10);
			}
		}
	}

	void FixedUpdate () {
		Vector3 pos = cameraToFollow.transform.position;
		
		// A camera x of 13 gives 13/8 = 1.625, which rounds to 2, so the grid sits at x 16.
		this.gameObject.transform.position = new Vector3(Mathf.Round (pos.x * (1 / 8.0f)) / (1 / 8.0f),
		 Mathf.Round (pos.y * (1 / 8.0f)) / (1 / 8.0f), 
		 this.gameObject.transform.position.z);
	}
}
