/*
 * Bridges the older GUIViewController and live game state into the newer interface. Start seeds
 * the stored values and broadcasts them, keeps the object across scene loads and, when the loaded
 * scene is "UI", adds StartScreen additively. Each Update compares ResourceManager amounts and
 * caps, the player name, the battle log flag and the castle level with the stored copies and
 * broadcasts only those that differ. OnGameViewChanged forwards view changes the other way, and
 * pressing F13 toggles canvasRoot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Resource = GameViewData.Resource;
using PlayerInfo = GameViewData.PlayerInfo;

public class UITester : GameViewBehaviour, IGameViewChangedHandler {
	
	public GameObject canvasRoot;
	
	/// <summary>
	/// Holds the last value broadcast per key; it serves as the old value for the next broadcast
	/// and as the change detector in Update.
	/// </summary>
	Dictionary<GameViewData.Resource, float> spoofResources = new Dictionary<Resource, float>();
	Dictionary<GameViewData.PlayerInfo, string> spoofInfos = new Dictionary<PlayerInfo, string>();
	
	void Start() {
		// Update reads Gold, Mana, Crystal, CastleLevel, PlayerName and BattleLogNotification by
		// index, so they must be seeded here; GoldCap and ManaCap are not seeded, which is why
		// Update checks ContainsKey for them.
		SpoofResource(GameViewData.Resource.CastleXP, 75, 0, 100);
        SpoofResource(GameViewData.Resource.CastleLevel, 5);
		SpoofResource(GameViewData.Resource.Gold, 420, 0, 1000);
        SpoofResource(GameViewData.Resource.Mana, 200, 0, 500);
        SpoofResource(GameViewData.Resource.Crystal, 3, 0, 100);
		SpoofInfo(GameViewData.PlayerInfo.PlayerName, "");
		SpoofInfo(GameViewData.PlayerInfo.BattleLogNotification, null);
        DontDestroyOnLoad(gameObject);

        if (Application.loadedLevelName == "UI") {
            Application.LoadLevelAdditive("StartScreen");
        }
	}
	
	//IGameViewChangedHandler implementation
	public void OnGameViewChanged(GameViewController.GameView oldView, GameViewController.GameView newView, GameViewController.GameViewChangeSource source) {
		// Changes whose source is None are not forwarded; a missing GUIViewController or an
		// unlisted view does nothing.
		if (source == GameViewController.GameViewChangeSource.None) return;
		GUIViewController guiViewController = GUIViewController.GetSingleton();
		if (guiViewController != null) {
			switch (newView) {
			case GameViewController.GameView.Attack:
				guiViewController.ToAttack();
				break;
			case GameViewController.GameView.Build:
				guiViewController.ToBuild();
				break;
			case GameViewController.GameView.FindOpponent:
				guiViewController.ToFindOpponent();
				break;
			case GameViewController.GameView.Main:
				guiViewController.ToMain();
				break;
			case GameViewController.GameView.SelectTarget:
				guiViewController.ToSelectTarget();
				break;
			case GameViewController.GameView.ServerBlocks:
				guiViewController.ToServerBlocks("server block through new ui testing!");
				break;
			case GameViewController.GameView.ServerSyncError:
				guiViewController.ServerSyncError();	
				break;
			case GameViewController.GameView.Start:
				guiViewController.ToStart();
				break;
			case GameViewController.GameView.Validate:
				guiViewController.ToValidate();
				break;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		GUIViewController guiViewController = GUIViewController.GetSingleton();
		if (guiViewController != null) {
			GUIViewController.ViewMode viewMode = guiViewController.currentViewMode;
            GameViewController.GameView ourGameView = GameViewController.GameView.None;
			// Maps the GUIViewController mode to its GameView value; modes not listed keep None.
			switch (viewMode) {
			case GUIViewController.ViewMode.ATTACK:
                ourGameView = GameViewController.GameView.Attack;
				break;
			case GUIViewController.ViewMode.BUILD:
                ourGameView = GameViewController.GameView.Build;
				break;
			case GUIViewController.ViewMode.MAIN:
                ourGameView = GameViewController.GameView.Main;
				break;
			case GUIViewController.ViewMode.FIND_OPPONENT:
                ourGameView = GameViewController.GameView.FindOpponent;
				break;
			case GUIViewController.ViewMode.SELECT_TARGET:
				ourGameView = GameViewController.GameView.SelectTarget;
				break;
			case GUIViewController.ViewMode.SERVER_BLOCKS:
				ourGameView = GameViewController.GameView.ServerBlocks;
				break;
			case GUIViewController.ViewMode.SERVER_SYNC_ERROR:
				ourGameView = GameViewController.GameView.ServerSyncError;
				break;
			case GUIViewController.ViewMode.START:
				ourGameView = GameViewController.GameView.Start;
				break;
			case GUIViewController.ViewMode.VALIDATE:
				ourGameView = GameViewController.GameView.Validate;
				break;
			}
		}
		ResourceManager resourceManager = ResourceManager.GetSingleton();
		if (resourceManager != null) {
			int gold = resourceManager.GetAmount(ResourceManager.ResourceType.GOLD);
			int goldCap = resourceManager.GetResourceCap(ResourceManager.ResourceType.GOLD);
			// Amount and cap are rebroadcast together when either one moved, and the stored float
			// is truncated to int before comparing. Example: stored 420 and live gold 500 with cap
			// 1000 sends 420 to 500 in the range 0 to 1000, then the cap.
			if ((int)spoofResources [Resource.Gold] != gold || !spoofResources.ContainsKey(Resource.GoldCap) || (int)spoofResources [Resource.GoldCap] != goldCap) {
				SpoofResource(Resource.Gold, gold, 0, goldCap);
				SpoofResource(Resource.GoldCap, goldCap);
			}
			
			int mana = resourceManager.GetAmount(ResourceManager.ResourceType.MANA);
			int manaCap = resourceManager.GetResourceCap(ResourceManager.ResourceType.MANA);
			if ((int)spoofResources [Resource.Mana] != mana || !spoofResources.ContainsKey(Resource.ManaCap) || (int)spoofResources [Resource.ManaCap] != manaCap) {
				SpoofResource(Resource.Mana, mana, 0, manaCap);
				SpoofResource(Resource.ManaCap, manaCap);
			}
			
			int crystals = resourceManager.GetAmount(ResourceManager.ResourceType.CRYSTAL);
			if ((int)spoofResources [Resource.Crystal] != crystals) {
				SpoofResource(Resource.Crystal, crystals, 0, resourceManager.GetResourceCap(ResourceManager.ResourceType.CRYSTAL));
			}
		}
		// An empty live username never overwrites the stored name.
		if (!string.IsNullOrEmpty(StaticGameUtility.username) && StaticGameUtility.username != spoofInfos[PlayerInfo.PlayerName]) {
			SpoofInfo(PlayerInfo.PlayerName, StaticGameUtility.username);
		}
		// The flag is stored as a string, "true" when set and null when clear, so non-empty means
		// set; it is rebroadcast only when the live bool and the stored string disagree.
		if ((StaticGameUtility.newBattleLog != !string.IsNullOrEmpty(spoofInfos[PlayerInfo.BattleLogNotification]))) {
			string newBoolString = StaticGameUtility.newBattleLog ? "true" : null;
			SpoofInfo(PlayerInfo.BattleLogNotification, newBoolString);
		}
        if (StaticGameUtility.castleLevel != spoofResources[Resource.CastleLevel]) {
            SpoofResource(Resource.CastleLevel, StaticGameUtility.castleLevel);
        }

		if(Input.GetKeyDown(KeyCode.F13)) {
			canvasRoot.SetActive(!canvasRoot.activeSelf);
		}
	}
	
	/// <summary>
	/// Each interested handler gets the stored value as the old value (or the new value on first
	/// use), the new value and the range. Storing happens after the broadcast so the old value can
	/// still be read.
	/// </summary>
	void SpoofResource(Resource resource, float value, float minValue = 0, float maxValue = float.PositiveInfinity) {
		BroadcastToAllGameObjectsWithInterface<IResourceChangedHandler>((x, y) => {
			if (x.AmIInterestedIn(resource)) {
				x.OnResourceChanged(resource, spoofResources.ContainsKey(resource) ? spoofResources[resource] : value, value, minValue, maxValue);
			}
		});
		spoofResources[resource] = value;
	}
	
	/// <summary>
	/// Uses the same broadcast-then-store order as SpoofResource, applied to string player info.
	/// </summary>
	void SpoofInfo(PlayerInfo info, string value) {
		BroadcastToAllGameObjectsWithInterface<IPlayerInfoChangedHandler>((x, y) => {
			if (x.AmIInterestedIn(info)) {
				x.OnPlayerInfoChanged(info, spoofInfos.ContainsKey(info) ? spoofInfos[info] : value, value);
			}
		});
		spoofInfos[info] = value;
	}
}
