using UnityEngine;
using System.Collections;

//to be implemented by game objects that contain audio sourcse
[RequireComponent(typeof(AudioSource))]
public class RandomSFXPlayer : MonoBehaviour {
    public bool playOnAwake;
    //array of audio clips that will be played randomly
    public AudioClip[] clips;

    AudioSource source;

    private void Awake()
    {
        source = gameObject.GetComponent<AudioSource>();

        if (playOnAwake)
        {
            Play();
        }
    }

	public void PlayDestructableObject() {
		GameObject go = new GameObject();
		go.transform.position = transform.position;
		AudioSource source = go.AddComponent<AudioSource>();
		RandomSFXPlayer random = go.AddComponent<RandomSFXPlayer>();
		//copy settings
		source.panStereo = this.source.panStereo;
		source.spatialBlend = this.source.spatialBlend;
		//use same set of sounds (random sfx default)
		random.clips = clips;

		random.Play();

		random.DieOnStop();
	}

    //plays random from array
    public void Play()
    {
        //choose random out of limits
        int index = Random.Range(0, clips.Length);

        source.Stop();
        source.clip = clips[index];
        source.Play();
    }
	/// <summary>
	/// Waits till playing is over, then destroys gameobject
	/// </summary>
	protected void DieOnStop() {
		//wait till ended
		float time = source.clip.length;
		StartCoroutine(DieInDelay(time));
	}
	
	private IEnumerator DieInDelay(float time) {
		yield return new WaitForSeconds(time);
		Destroy(gameObject);
	}
}
