using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;
using UnityEngine.EventSystems;

/* Description
 * Audio manager uses configuration for storing audio EVENTS - an event is determined by
 * its string name key so that we can organize sounds in a nice way
 *
 * an event has the following attributes:
 * - name
 * - list of audioclips to choose randomly from when event is triggered
 * - volume applied to the event
 * - pitch modification
 * - volume or pitch variation, to create some unpredictability in game sound and make it less robotic and repetitive
*/

//plays sound events triggered from the world and from the UI
public class AudioManager : GameViewBehaviour, IPlaySoundHandler {
	//limit of audio sources
	private const int source_limit = 40;

	[System.Serializable]
	public class SoundEvent {
		public string eventKey;
		public List<AudioClip> clips;
		public float volume;
		public float volumeVariation;
		public float pitchMod;
		public float pitchVariation;
	};

	//list of events
	public List<SoundEvent> soundEvents;

	//singleton for editor use
	static private AudioManager singleton;

	//curve of sound falloff
	public AnimationCurve falloffCurve;
	//can be set by any to 0 to mute game
	public static float effectVolume = 1f;

	//used for organizing sources around listener
	List<AudioSource> sources = new List<AudioSource>();

	// Use this for initialization
	void Awake () {
		base.Awake();
		//singleton pattern
		if (singleton != null && singleton != this) {
			Destroy(gameObject);
			return;
		}
		singleton = this;

		DontDestroyOnLoad(gameObject);

		List<Configurations.AudioEventConfiguration> configurations = Configurations.GetSingleton().GetAudioEventConfigurations();

		soundEvents = new List<SoundEvent>();

		foreach (Configurations.AudioEventConfiguration configuration in configurations) {
			SoundEvent newEvent = new SoundEvent();
			newEvent.eventKey = configuration.eventKey;;
			newEvent.volume = configuration.volume;
			newEvent.volumeVariation = configuration.volumeVariation;
			newEvent.pitchMod = configuration.pitchMod;
			newEvent.pitchVariation = configuration.pitchVariation;
			newEvent.clips = new List<AudioClip>();
			foreach (string clipName in configuration.clipNames) {
				AudioClip loadedClip = Resources.Load<AudioClip>("Sound effects/" + clipName);

				if (loadedClip == null) {

					Debug.LogError("No audio clip found! " + clipName);
				}
				else {
					
					newEvent.clips.Add(loadedClip);
				}
			}
			if (newEvent.clips.Count > 0)
				soundEvents.Add(newEvent);
		}
	}

	public static AudioManager GetSingleton() {
		if (singleton == null) {
			GameObject go = new GameObject();
			singleton = go.AddComponent<AudioManager>();
		}
		return singleton;
	}

	/// <summary>
	/// Get list of events with given key or of one element if there is only one with this key ... returns copy of list so that it doesnt accidentaly bug with a change
	/// </summary>
	List<SoundEvent> GetEvents(string key) {
		List<SoundEvent> result = new List<SoundEvent>();

		for (int i = 0; i < soundEvents.Count; i++) {
			if (soundEvents[i].eventKey == key) {
				result.Add(soundEvents[i]);
			}
		}

		return result;
	}

	/// <summary>
	/// Plays given audioclip with given pitch and volume on first available audio source, setting audio source up. If no source available, then creates a new one if below limit, otherwise doesnt play sound
	/// </summary>
	/// <param name="clip">Clip to play</param>
	/// <param name="volume">Volume to play at</param>
	/// <param name="pitch">Pitch to play at. 1 is base pitch.</param>
	void Play(AudioClip clip, float volume, float pitch) {
		AudioSource firstFreeSource = null;
		//look for free source
		foreach (AudioSource source in sources) {
			if (firstFreeSource == null && !source.isPlaying) {
				firstFreeSource = source;
			}
		}

		//if didnt find any, maybe instantiate new one (never destroyed because sources are cool)
		if (firstFreeSource == null && sources.Count() < source_limit) {
			firstFreeSource = gameObject.AddComponent<AudioSource>();
			sources.Add(firstFreeSource);
		}



		if (firstFreeSource != null) {
			firstFreeSource.clip = clip;
			firstFreeSource.loop = false;
			firstFreeSource.volume = volume * effectVolume;
			firstFreeSource.pitch = pitch;
			firstFreeSource.Play();
		}
	}

	public void OnPlayWorldSoundEvent(string eventKey, Vector3 worldPosition, float volume = 1f) {
		List<SoundEvent> evInstances = GetEvents(eventKey);

		foreach (SoundEvent se in evInstances) {
			//play one random of them
			Play(se.clips[Random.Range(0, se.clips.Count)],		//choose random clip from possible ones
			     (se.volume + se.volumeVariation * Random.Range(-1f, 1f)) * volume, //calculate volume taking into account configuration values and random variation
			     1f + se.pitchMod + se.pitchVariation * Random.Range(-1f, 1f));		//calculate pitch taking into account configuration values and random variation
		}
	}

	public void OnPlayUISoundEvent(string eventKey, float volume = 1f) {
		List<SoundEvent> evInstances = GetEvents(eventKey);

		foreach (SoundEvent se in evInstances) {
			//play one random of them
			Play(se.clips[Random.Range(0, se.clips.Count)],       //choose random clip from possible ones
			     (se.volume + se.volumeVariation * Random.Range(-1f, 1f)) * volume, //calculate volume taking into account configuration values and random variation
			     1f + se.pitchMod + se.pitchVariation * Random.Range(-1f, 1f));       //calculate pitch taking into account configuration values and random variation
		}
	}
}
