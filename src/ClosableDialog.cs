/*
 * Close destroys the whole game object that this component is attached to.
 */
using UnityEngine;

public class ClosableDialog : MonoBehaviour {

	public void Close () {
        Destroy(gameObject);
	}

}
