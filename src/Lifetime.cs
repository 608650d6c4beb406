using UnityEngine;
using System.Collections;

public class Lifetime : MonoBehaviour {

    public float lifetime;

	// Use this for initialization
	void Start () {
        StartCoroutine(KillSelf());
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    IEnumerator KillSelf() {
        yield return new WaitForSeconds(lifetime);
        Destroy(gameObject);
    }
}
