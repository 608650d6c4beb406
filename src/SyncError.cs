/*
 * Resets the game by clearing the logged session id, destroying every object and the view state,
 * then reloading the Init scene.
 */
using UnityEngine;

public class SyncError : MonoBehaviour {
	// Use this for initialization
	void Start () {
		RestartGame();
	}

	public static void RestartGame()
	{
		LoggingHelper.ClearSessionId();
		// This includes the NetworkManager kept by DontDestroyOnLoad, dropping its session.
		foreach (var o in FindObjectsOfType<GameObject>()) {
			Destroy(o);
		}
		GameViewBehaviour.currentGameView = GameViewController.GameView.None;
		Application.LoadLevel("Init");
	}
}
