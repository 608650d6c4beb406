using UnityEngine;

public class Rotator : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        transform.Rotate(vector * Time.deltaTime, space);
	}

    public Vector3 vector;
    public Space space;
}
