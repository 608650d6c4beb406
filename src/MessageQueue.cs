/*
 * Sends queued POST requests to the server one at a time and handles the replies. AddItem enqueues
 * a message. When no request is in flight and the network is not blocked, Update posts the message
 * at the head and starts WaitForFinish. That coroutine parses the JSON reply. On a normal reply it
 * dequeues the message and calls its callback, and a reported server error goes to
 * HandleServerError. Any other outcome leaves the message at the head to be sent again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

public class MessageQueue : GameViewBehaviour {
	public delegate void MessageCallback( WWW www );
	/// <summary>
	/// Seconds of continuous failure, counted from the first failed attempt, before the sync-error
	/// view is requested.
	/// </summary>
	private const double secondsUntilTimeout = 5.0;

	private struct Message {
		public string uri;
		public string contentType;
		public string body;
		public MessageCallback callback;
	}

	private static MessageQueue singleton;

	private Queue<Message> queue = new Queue<Message> ();
	/// <summary>
	/// True while a request is in flight. It stops Update from starting a second one, so messages
	/// go out strictly in order.
	/// </summary>
	private bool operating;
	/// <summary>
	/// Timestamp of the first failure in the current run of failures. Any success sets it back to
	/// null.
	/// </summary>
	private double? firstFailed;

	public static MessageQueue GetSingleton()
	{
		// Unity's bool conversion treats a destroyed object as false, so a stale reference is
		// replaced by a scene lookup or by a new GameObject.
		if( !singleton )
			singleton = FindObjectOfType<MessageQueue> ();
		if( !singleton )
			singleton = new GameObject { name = typeof( MessageQueue ).Name }.AddComponent<MessageQueue> ();
		return singleton;
	}
		

	new void Awake()
	{
		base.Awake ();
		// Keeps the queue and any pending messages alive across scene loads.
		DontDestroyOnLoad (this.gameObject);
	}

	void Update()
	{
		if (NetworkManager.blockNetwork)
			return;
		
		if (!operating && queue.Count > 0) {
			operating = true;
			// Peek, not Dequeue, so a failed send is retried next frame with the same message.
			Message msg = queue.Peek ();
			WWW www = Post( msg.uri, msg.contentType, msg.body );
			StartCoroutine( WaitForFinish( www ) );
		}

	}

	private IEnumerator WaitForFinish(WWW www) {
		// Wait for response from server
		yield return www;

		// Mark that we no longer operate and continue
		operating = false;

		bool success = false;

		// Read back message and send it to processing
		if (www.error == null) {
			Debug.Log ("WWW Ok! to " + www.url);

			fsData data = new fsData ();
			fsJsonParser.Parse (www.text, out data);

			// Dictionary
			Dictionary<string, fsData> dict = data.AsDictionary;

			// Check if response is from zentalor.
			if (dict.ContainsKey ("is_zentalor") && dict ["is_zentalor"].AsBool) {

				// Handle server side error
				if (dict.ContainsKey ("failed") && dict ["failed"].AsBool) {
					HandleServerError (dict["error"].AsString);
				} else {
					// The message is removed only after a valid reply, just before its callback
					// runs.
					Message msg = queue.Dequeue ();
					if (msg.callback != null)
						msg.callback (www);
				}
					
				// A reply carrying the marker counts as a success even when it reports a server
				// error, so it resets the failure timer.
				success = true;

			} else {
				Debug.Log ("WWW Error: Response was not from Zentalor");
			}

		}

		if (!success) {
			// Example: a first failure at t=100 stores 100. A later failure at t=104 only retries,
			// while one at t=106 gives 105 < 106 and requests ServerSyncError.
			if (!firstFailed.HasValue) {
				firstFailed = Helper.GetDebuggedTimestamp();
			} else if ((firstFailed + secondsUntilTimeout) < Helper.GetDebuggedTimestamp()) {
				RequestGameView (GameViewController.GameView.ServerSyncError, GameViewController.GameViewChangeSource.System);
			}
		} else {
			firstFailed = null;
		}


	}

	// Remove current outgoing message from queue and handle error message from server
	private void HandleServerError(string error) {

		// Drops the message that caused the error, so it is not retried.
		queue.Dequeue ();

		if (error.StartsWith ("6:")) {
			RequestGameView (GameViewController.GameView.ServerBlocks, GameViewController.GameViewChangeSource.System);
			BroadcastToAllGameObjectsWithInterface<IServerBlocksHandler> (
				delegate(IServerBlocksHandler x, bool y) {
					x.OnServerBlocks (ServerBlocksReason.PlayerUnderAttack);
				}
			);
		} else if (error.StartsWith ("7:")) {
			// Setting this makes Update return early, so nothing more is sent from the queue.
			NetworkManager.blockNetwork = true;
			RequestGameView (GameViewController.GameView.ServerBlocks, GameViewController.GameViewChangeSource.System);
			BroadcastToAllGameObjectsWithInterface<IServerBlocksHandler> (
				delegate(IServerBlocksHandler x, bool y) {
					x.OnServerBlocks (ServerBlocksReason.ClientTooOld);
				}
			);
		} else if (error.StartsWith ("8:")) {
			Debug.Log ("Suitable opponent was not found");
			BroadcastToAllGameObjectsWithInterface<IFindOpponentHandler>( 
				delegate(IFindOpponentHandler x, bool y) {
					x.OnOpponentNotFound();
				}
			);
		} else if (error.StartsWith ("10:")) {
			Debug.Log ("Invalid username");
			// Keeps only the text after the prefix. For example, "10:abc" becomes "abc".
			string failText = error.Substring (error.IndexOf ("10:") + "10:".Length );
			BroadcastToAllGameObjectsWithInterface<IGameLoginHandler>( 
				delegate(IGameLoginHandler x, bool y) {
					x.OnRegisterFailed(failText);
				}
			);
		} else {
			Debug.Log ("Server send an error");
			RequestGameView (GameViewController.GameView.ServerSyncError, GameViewController.GameViewChangeSource.System);
		}
	}

	public void AddItem( 
	                    string uri,
	                    string contentType,
	                    string body,
	                    MessageCallback callback )
	{
		var item = new Message ();
		item.uri = uri;
		item.contentType = contentType;
		item.body = body;
		item.callback = callback;
		queue.Enqueue (item);
	}

	private WWW Post(
		string path,
		string contentType,
		string body
		)
	{
		var headers = new Dictionary<string, string> ();
		headers.Add ("Content-Type", contentType);
		// Content-Length is the count of UTF-8 bytes, which can be larger than the character count
		// for non-ASCII text.
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes (body.ToCharArray ());
		headers.Add ("Content-Length", bytes.Length.ToString ());
		return new WWW( NetworkManager.serverAddress + path, bytes, headers );
	}


	public enum ServerBlocksReason {
		ClientTooOld,
		PlayerUnderAttack
	}

}
