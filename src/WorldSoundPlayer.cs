using UnityEngine;

//to be implemented by game objects that contain audio sourcse
public class WorldSoundPlayer : GameViewBehaviour {
	
	public void PlaySoundEvent(string eventKey) {
		//play since everybody is equally close for now
		BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler>((x, y) => {
			x.OnPlayWorldSoundEvent(eventKey, transform.position);
		});
	}
}
