/*
 * Drives the client's conversation with the game server. InitNetworking either logs in with a
 * stored uid or asks login handlers to show registration. From there, login, castle load and
 * battle-log load run as a chain, each response callback queuing the next request. Outgoing DTOs
 * are serialized to JSON and put on the shared MessageQueue, stamped with the session id captured
 * at login. While a session exists, Update pings the server periodically, and the save, attack and
 * tutorial methods post game state. With networking disabled, fake logs, a self-attack and a
 * direct jump to the main view stand in for the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;
using UnityEngine.EventSystems;

using FullSerializer;

using dtos.toServer;
using dtos.toClient;
using gameConfig;
using networkConfig;

public class NetworkManager : GameViewBehaviour, IEventSystemHandler, IGameRegisterHandler
{
	/// <summary>
	/// Checked by InitNetworking, Update, the save, attack and tutorial methods and focus handling;
	/// when false, none of them queue requests and the game runs on local state.
	/// </summary>
	public static bool NETWORKING_ENABLED = true;
	private static bool generateFakeBattleLogs = false;

	/// <summary>
	/// Only consulted by OnApplicationFocus, where true suppresses the restart after a long
	/// absence.
	/// </summary>
	public static bool blockNetwork = false;	// for debugging pruposes

	/// <summary>
	/// Read once when the class is first used; the GAME_SERVER_ADDRESS environment variable
	/// overrides the built-in default.
	/// </summary>
	public static readonly string	serverAddress		= System.Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "http://203.0.113.11:80";

	/// <summary>
	/// One serializer shared by all instances, used both for outgoing DTOs and for reading response
	/// content.
	/// </summary>
	private static fsSerializer _serializer = new fsSerializer();

	/// <summary>
	/// Zero until a login response arrives; Update skips pinging while it is zero, and DtoToJson
	/// stamps its current value on each BaseToServerDTO request.
	/// </summary>
	private long sessionId;

	private static NetworkManager singleton;
	/// <summary>
	/// Returns the cached instance, else one found in the scene, else a new GameObject carrying the
	/// component; Unity's overloaded bool test treats a destroyed component as missing, so a
	/// destroyed singleton gets replaced.
	/// </summary>
	public static NetworkManager GetSingleton()
	{
		if(!singleton) {
			singleton = FindObjectOfType (typeof(NetworkManager)) as NetworkManager;
		}

		if(!singleton) {
			GameObject go = new GameObject("Network manager");
			singleton = go.AddComponent<NetworkManager>();
		}

		return singleton;
	}

	void Awake()
	{
		Debug.Log (Application.loadedLevelName);
		base.Awake ();	// GameViewBehaviour's Awake()
		// Keeps the manager, and with it the session id, alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}
		
	public void InitNetworking()
	{
		if(NETWORKING_ENABLED)
		{
			CheckForAccount();
		}
		else
		{
			if(generateFakeBattleLogs)
				GenerateFakeBattleLogs();

			TutorialManager.GetSingleton().Init();
			// Offline init jumps to the main view only from the None or Start views, leaving any
			// other current view in place.
			if(currentGameView == GameViewController.GameView.None || currentGameView == GameViewController.GameView.Start)
				RequestGameView(GameViewController.GameView.Main, GameViewController.GameViewChangeSource.System);
		}
	}

	/// <summary>
	/// Adds five entries for i from 4 down to 0, each an hour older per step (i = 2 is stamped 7200
	/// s before now), so only the newest, i = 0, is marked new. Outcome and loot are random, and
	/// existing entries are kept.
	/// </summary>
	private void GenerateFakeBattleLogs()
	{
		bool hasNewLog = false;
		for (int i = 4; i >= 0; i--) {
			StaticGameUtility.BattleLogLine battleLogLine = new StaticGameUtility.BattleLogLine();
			battleLogLine.attackerName = "Fake Attacker " + i;
			battleLogLine.attackerUid = i;
			battleLogLine.timestamp = Helper.GetTimestamp() - (3600d * i);	//unixtimestamp in sec
			battleLogLine.isNew = i == 0;
			if(battleLogLine.isNew)
				hasNewLog = true;
			battleLogLine.outcome = UnityEngine.Random.Range (0f, 1f) < 0.5f ? GameConfigs.Outcome.LOSS : GameConfigs.Outcome.VICTORY;
			battleLogLine.stolenGold = Mathf.RoundToInt (UnityEngine.Random.Range (0f, 10000f));
			battleLogLine.stolenMana = Mathf.RoundToInt (UnityEngine.Random.Range (0f, 10000f));
			StaticGameUtility.battleLog.Add(battleLogLine);
		}
		StaticGameUtility.newBattleLog = hasNewLog;


	}

	/// <summary>
	/// Static, so all instances share one ping timer; starting at 0, the first ping fires once
	/// clientPingRate seconds have passed since startup.
	/// </summary>
	private static float lastUpdate = 0;
	
	void Update()
	{
		if(NETWORKING_ENABLED)
		{
			if(sessionId == 0)
				return;
			
			float curtime = Time.realtimeSinceStartup;
			// Real time ignores timeScale; e.g. with a rate of 5 and a last ping at 12.0, the next
			// fires on the first frame at or after 17.0.
			if(curtime >= lastUpdate+NetworkConfig.clientPingRate)
			{
				lastUpdate = curtime;
				PingServer();
			}
		}
	}

	private void PingServer()
	{
		BaseToServerDTO ping = new BaseToServerDTO();

		// No callback, so the ping's response is never read.
		Post ("/player/ping", DtoToJson(ping));
	} 

	private void CheckForAccount()
	{
		// A nonzero stored uid means an account exists; zero asks every IGameLoginHandler to show
		// registration instead.
		if(ClientConfig.uid != 0) 
		{
			Login ();
		} 
		else 
		{
			BroadcastToAllGameObjectsWithInterface<IGameLoginHandler>( (x, y) => {
				x.OnRegisterShow();
			});
		}
	}

	private void Login()
	{
		LoginDTO login = new LoginDTO();
		login.uid 	= ClientConfig.uid;

		Post ("/player/login", DtoToJson(login), HandleLoginResponse);
	}

	private void HandleLoginResponse(WWW www)
	{
		// A null result ends the login chain here, so the castle is never loaded.
		LoginResultDTO loginResult = ValidateDtoToJson<LoginResultDTO>(www);
		
		if (loginResult != null) {
			sessionId = loginResult.sessionId;
			
			StaticGameUtility.username = loginResult.username;
			// This value is later compared with each attack timestamp to flag new battle-log
			// entries.
			StaticGameUtility.lastLogin = Helper.LongMillisecondsToDoubleSeconds(loginResult.lastLogin);	//convert ms to s
			
			LoadCastle();
		}
	}


	public void OnRegister(string username)
	{
		RegisterDTO register = new RegisterDTO();
		register.username = username;
		
		Post ("/player/register", DtoToJson (register), HandleRegisterResponse);
	}
	
	private void HandleRegisterResponse(WWW www)
	{
		RegisterResultDTO registerResult = ValidateDtoToJson<RegisterResultDTO>(www);
		
		if(registerResult != null) 
		{
			// A parsed response can still report failure; listeners then get an empty message.
			if (registerResult.failed) 
			{
				BroadcastToAllGameObjectsWithInterface<IGameLoginHandler>( (x, y) => {
					x.OnRegisterFailed(string.Empty);
				});
			} 
			else 
			{
				// The new uid is stored first, so Login sends it just like a returning player's.
				ClientConfig.uid = registerResult.uid;
				Login();
			}
		}
	}

	private void LoadCastle()
	{
		CastleLoadDTO load = new CastleLoadDTO();

		Post ("/castle/load", DtoToJson(load), HandleLoadResponse);
	}

	private void HandleLoadResponse(WWW www)
	{
		CastleLoadResultDTO castleLoadResult = ValidateDtoToJson<CastleLoadResultDTO>(www);
		
		if(castleLoadResult != null) 
		{	
			ClientConfig.cid = castleLoadResult.castleId;

			// Castle and economy payloads arrive as Base64 text and are decoded with DecodeString
			// before XML parsing.
			SaveGameStateManager.ConstructionData constructionData = SaveGameStateManager.ParseXMLData<SaveGameStateManager.ConstructionData>(DecodeString(castleLoadResult.data));
			StaticGameUtility.castleData = constructionData;

			SaveGameStateManager.EconomyData economyData = SaveGameStateManager.ParseXMLData<SaveGameStateManager.EconomyData>(DecodeString(castleLoadResult.economyData));
			StaticGameUtility.economyData = economyData;
			
			StaticGameUtility.SetResource(ResourceManager.ResourceType.GOLD, castleLoadResult.gold);
			StaticGameUtility.SetResource(ResourceManager.ResourceType.MANA, castleLoadResult.mana);
			StaticGameUtility.SetResource(ResourceManager.ResourceType.CRYSTAL, castleLoadResult.crystal);
			
			StaticGameUtility.castleLevel = castleLoadResult.level;

			// The server string must match a TutorialState member name; SaveCastle and
			// SaveTutorialProgress send it back with ToString.
			TutorialManager.tutorialState = (TutorialManager.TutorialState)System.Enum.Parse(typeof(TutorialManager.TutorialState), castleLoadResult.tutorialProgress);

			// Marked loaded before tutorial init and the battle-log request, the last link of the
			// chain.
			StaticGameUtility.dataLoaded = true;
			
			TutorialManager.GetSingleton().Init();
			LoadBattleLog();
		}
	}

	private void LoadBattleLog()
	{
		ListAttacksDTO listAttack = new ListAttacksDTO();

		Post ("/attack/list", DtoToJson(listAttack), HandleListAttacksResponse);
	}

	private void HandleListAttacksResponse(WWW www)
	{
		ListAttacksResultDTO listAttacksResult = ValidateDtoToJson<ListAttacksResultDTO>(www);
		if(listAttacksResult != null) 
		{	
			bool hasNew = false;
			// Replaces the whole log. An entry is new if later than lastLogin: with lastLogin at
			// 1000.0 s, an attack at 1000500 ms becomes 1000.5 s and is flagged.
			StaticGameUtility.battleLog.Clear();
			foreach (var attackLog in listAttacksResult.attacks) {
				StaticGameUtility.BattleLogLine battleLogLine = new StaticGameUtility.BattleLogLine();
				battleLogLine.attackerName = attackLog.attackerName;
				battleLogLine.attackerUid = attackLog.attackerUid;
				battleLogLine.timestamp = Helper.LongMillisecondsToDoubleSeconds(attackLog.timestamp);
				battleLogLine.isNew = battleLogLine.timestamp > StaticGameUtility.lastLogin;
				if(battleLogLine.isNew)
					hasNew = true;
				battleLogLine.outcome = attackLog.outcome;
				battleLogLine.stolenGold = attackLog.stolenGold;
				battleLogLine.stolenMana = attackLog.stolenMana;
				StaticGameUtility.battleLog.Add(battleLogLine);
			}
			StaticGameUtility.newBattleLog = hasNew;

			// Login completes only here, after the login, castle and attack-list responses have
			// all parsed.
			BroadcastToAllGameObjectsWithInterface<IGameLoginHandler>( (x, y) => {
				x.OnLoginDone();
			});
		}
	}
	
	public void DoSaveCastle(string castleData)
	{
		if(NETWORKING_ENABLED)
		{
			SaveCastle(castleData);
		}
	}
	
	private void SaveCastle(string castleData)
	{
		CastleSaveDTO save = new CastleSaveDTO ();
		save.castleId	= ClientConfig.cid;
		// Base64 of the UTF-8 bytes, the inverse of the decode in HandleLoadResponse; level and
		// tutorial state travel with it.
		save.data 		= EncodeString(castleData);
		save.level 		= StaticGameUtility.castleLevel;
		save.tutorialProgress = TutorialManager.tutorialState.ToString();
		
		Post ("/castle/save", DtoToJson(save));
	}
	
	public void DoSaveEconomy(string economyData)
	{
		if(NETWORKING_ENABLED)
		{
			SaveEconomy(economyData);
		}
	}


	private void SaveEconomy(string economyData)
	{
		EconomySaveDTO save = new EconomySaveDTO ();
		save.castleId	= ClientConfig.cid;
		save.economyData	= EncodeString(economyData);
		save.gold 		= StaticGameUtility.GetResource(ResourceManager.ResourceType.GOLD);
		save.mana 		= StaticGameUtility.GetResource(ResourceManager.ResourceType.MANA);
		save.crystal 	= StaticGameUtility.GetResource(ResourceManager.ResourceType.CRYSTAL);

		// Zero mana or gold is logged as an error and pauses the editor via Debug.Break, but the
		// save is still posted.
		if (save.mana == 0 || save.gold == 0) {
			Debug.LogError("Mana " + save.mana + ", Gold " + save.gold);
			Debug.Break();
		}

		Post ("/economy/save", DtoToJson(save));
	}

	public void DoStartAttack()
	{
		if(NETWORKING_ENABLED)
		{
			AttackStartDTO attack = new AttackStartDTO();

			Post ("/attack/start", DtoToJson(attack), CheckStartAttack);
		}
		else
		{
			// Offline, the player attacks their own castle instead.
			AttackOwnCastle();
		}
	}

	public void AttackOwnCastle()
	{
		StaticGameUtility.targetCastle = new StaticGameUtility.PveCastleToAttack ();
		// Uses the player's own construction data with zero gold, mana and trophy.
		StaticGameUtility.targetCastle.data = StaticGameUtility.castleData;
		StaticGameUtility.targetCastle.gold = 0;
		StaticGameUtility.targetCastle.mana = 0;
		StaticGameUtility.targetCastle.trophy = 0;
		
		BroadcastToAllGameObjectsWithInterface<IFindOpponentHandler>( (x, y) => {
			x.OnOpponentFound();
		});
	}

	private void CheckStartAttack(WWW www)
	{
		// reportError is false; a failed parse switches to the ServerSyncError view instead.
		AttackStartResultDTO attackResult = ValidateDtoToJson<AttackStartResultDTO>(www, false);

		if (attackResult != null) {
			string dataStr = DecodeString(attackResult.data);
			StaticGameUtility.PlayerCastleToAttack playerCastle = new StaticGameUtility.PlayerCastleToAttack();
			playerCastle.playerName	= attackResult.playerName;
			playerCastle.cid 		= attackResult.castleId;
			playerCastle.level 		= attackResult.level;
			// The Base64 payload is decoded to a string, then parsed into construction data.
			playerCastle.data 		= SaveGameStateManager.ParseStringToConstructionData(dataStr);
			playerCastle.gold 		= attackResult.gold;
			playerCastle.mana 		= attackResult.mana;
			playerCastle.trophy 	= 0;
			StaticGameUtility.targetCastle = playerCastle;

			BroadcastToAllGameObjectsWithInterface<IFindOpponentHandler>( (x, y) => {
				x.OnOpponentFound();
			});
		} else {
			RequestGameView(GameViewController.GameView.ServerSyncError, GameViewController.GameViewChangeSource.System);
		}
	}

	public void DoEndAttack(GameConfigs.Outcome outcome, int starCount)
	{
		if(NETWORKING_ENABLED)
		{
			AttackEndDTO attack = new AttackEndDTO ();
			// Expects the PlayerCastleToAttack set by CheckStartAttack; the gold and mana sent are
			// those received at attack start.
			StaticGameUtility.PlayerCastleToAttack playerCastle = StaticGameUtility.targetCastle as StaticGameUtility.PlayerCastleToAttack;
			attack.castleId = playerCastle.cid;
			attack.outcome	= outcome;
			attack.gold = playerCastle.gold;
			attack.mana = playerCastle.mana;
			attack.stars = starCount;

			Post ("/attack/end", DtoToJson(attack), CheckEndAttack);
		}
	}

	public void CheckEndAttack(WWW www)
	{
		// Only the transport error is checked; the response body is ignored.
		if (!CheckIsOk (www)) {
			RequestGameView(GameViewController.GameView.ServerSyncError, GameViewController.GameViewChangeSource.System);
		}
	}

	public void SaveTutorialProgress(TutorialManager.TutorialState progress)
	{
		if(NETWORKING_ENABLED)
		{
			TutorialProgressSaveDTO save = new TutorialProgressSaveDTO();
			save.castleId = ClientConfig.cid;
			save.tutorialProgress 	= progress.ToString ();
			
			Post ("/castle/save_tutorial_progress", DtoToJson(save), CheckSaveTutorialProgress);
		}
	}

	public void CheckSaveTutorialProgress(WWW www)
	{
		if (!CheckIsOk (www)) {
			RequestGameView(GameViewController.GameView.ServerSyncError, GameViewController.GameViewChangeSource.System);
		}
	}

	private void OnError()
	{
	}
	
	private IEnumerator Restart()
	{
		yield return new WaitForSeconds(0.5f);
		CheckForAccount();
	}

	//
	//	HELPER METHODS
	//
	
	private bool CheckIsOk(WWW www)
	{
		// True when WWW reports no error text, whatever the body holds.
		return string.IsNullOrEmpty(www.error);
	}

	/// <summary>
	/// Parses the response text, takes its content field and deserializes it into a fresh T. On
	/// failure it logs the serializer messages, calls OnError unless reportError is false, and
	/// returns default(T), null for the DTO classes.
	/// </summary>
	private T ValidateDtoToJson<T>(WWW www, bool reportError = true)
	{
		fsData data = new fsData();
		fsJsonParser.Parse(www.text, out data);
		
		Dictionary<string, fsData> dto = data.AsDictionary;
		
		T resultDTO = (T) Activator.CreateInstance(typeof(T));
		fsData contentJson = dto["content"];
		fsResult result = _serializer.TryDeserialize(contentJson, ref resultDTO);
		
		if(result.Succeeded)
			return resultDTO;
		else
			Debug.Log ("JSON converse failed: " + result.FormattedMessages);
		
		if(reportError)
			OnError();
		
		return default(T);
	}
	
	/// <summary>
	/// The overload is chosen by the DTO's static type; this one stamps uid, session id and
	/// version, the other only the version.
	/// </summary>
	private fsData DtoToJson (BaseToServerDTO dto)
	{
		dto.uid 			= ClientConfig.uid;
		dto.sessionId 		= sessionId;
		dto.clientVersion	= NetworkConfig.networkVersion;
		
		return objectToDTO(dto);
	}

	private fsData DtoToJson (VersionedToServerDTO dto)
	{
		dto.clientVersion	= NetworkConfig.networkVersion;
		
		return objectToDTO(dto);
	}
	
	private fsData objectToDTO(object dto)
	{
		fsData jsonData = new fsData();
		
		_serializer.TrySerialize(dto.GetType(), dto, out jsonData);
		
		return jsonData;
	}
	
	/// <summary>
	/// Each Post overload turns its data into JSON text and enqueues it on the shared MessageQueue;
	/// a null callback means the response goes unhandled.
	/// </summary>
	private void Post(string path, fsData jsonData)
	{
		string json = fsJsonPrinter.CompressedJson(jsonData);
		MessageQueue.GetSingleton().AddItem(path, "application/json", json, null);
	}
	
	private void Post (string path, fsData jsonData, MessageQueue.MessageCallback callback)
	{
		string json = fsJsonPrinter.CompressedJson(jsonData);
		MessageQueue.GetSingleton().AddItem(path, "application/json", json, callback);
	}
	
	private void Post (string path, JSONObject jsonObject)
	{
		string json = jsonObject.ToString();
		MessageQueue.GetSingleton().AddItem(path, "application/json", json, null);
	}
	
	private void Post (string path, JSONObject jsonObject, MessageQueue.MessageCallback callback)
	{
		string json = jsonObject.ToString();
		MessageQueue.GetSingleton().AddItem(path, "application/json", json, callback);
	}
	
	
	//
	//	ENCODING/DECODING WITH BASE64
	//
	
	private static string EncodeString(string input) 
	{
		return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
	}
	
	private static string DecodeString(string input)
	{
		// Inverse of EncodeString; Convert.FromBase64String throws FormatException on text that
		// isn't valid Base64.
		return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(input));
	}

	/// <summary>
	/// Real time when focus was lost; 0 means no absence is pending.
	/// </summary>
	private float pausedAt = 0;

	private void OnApplicationFocus(bool focusStatus)
	{
		Debug.Log("OnApplicationFocus: " + focusStatus);
		if(NETWORKING_ENABLED && !blockNetwork)
		{
			float curtime = Time.realtimeSinceStartup;
			if (!focusStatus) {
				pausedAt = curtime;									//store the time when the player left
			} else if(pausedAt != 0) {
				// E.g. focus lost at 100 s and regained at 131 s restarts the game; regained at
				// 125 s only clears pausedAt.
				if(pausedAt + 30<curtime) {							//did the player leave the window for more than 30 sec?
					SyncError.RestartGame();						//reload the game
				}
				pausedAt = 0;
			}
		}
	}

}
