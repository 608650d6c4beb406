using UnityEngine;

public class ParticlesOnTop : MonoBehaviour {
	// Use this for initialization
	private void Start () {
		//sets particle system's order in layer to top
		if (GetComponent<ParticleSystem>() != null) {
			GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 10000;
		}
		//sets legacy particle emitter's order in layer to top
		if (GetComponent<ParticleEmitter>() != null) {
			GetComponent<ParticleEmitter>().GetComponent<Renderer>().sortingOrder = 10000;
		}
	}
}
