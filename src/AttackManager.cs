/*
 * Runs one attack on a target castle. Start records the castle's gold, mana and trophies, counts
 * defender rooms, and splits the castle's gold and mana evenly across the rooms that generate or
 * store each. RoomDamaged turns damage dealt to those rooms into looted gold and mana, drawn from
 * the per-room shares. Update checks each frame for new stars, all rooms destroyed, time running
 * out or forces running out. EndAttack settles the result once, pays out loot on victory, reports
 * non-PvE attacks to the network and notifies IAttackHandler listeners. With the tutorial
 * cinematic flag set, a timed scripted fight replaces this flow.
 */
using UnityEngine;
using gameConfig;
using UnityEngine.EventSystems;
using System.Collections.Generic;


public class AttackManager : GameViewBehaviour, IRoomDamagedHandler {
	public int battleLastsSeconds;
	public double startTime;

	private int availableGold;
	private int availableMana;
	private int availableTrophy;

	private bool attackEnded;

	/// <summary>
	/// Time at which the inventory and the field were first both found empty; the attack ends five
	/// seconds after it.
	/// </summary>
	private double? forcesDepletedAt;

	private int initialBuildingCount;

	/// <summary>
	/// Remaining loot per resource room, each seeded with an equal share of the castle's total in
	/// Start.
	/// </summary>
	private Dictionary<GameObject, float> goldInRoom = new Dictionary<GameObject, float>();
	private Dictionary<GameObject, float> manaInRoom = new Dictionary<GameObject, float>();

	private int oldStarCount;

	[HideInInspector]
	public float raidedMana;
	[HideInInspector]
	public float raidedGold;

	public static bool tutorialFirstAttack;
	public static bool tutorialCinematic = false;
	private bool tutorialFightEnded = false;

	/// <summary>
	/// Equal per-room share; a room yields this much in total once damage equal to its
	/// forceToEndure has been applied.
	/// </summary>
	private float avgGold;
	private float avgMana;

	// Use this for initialization
	void Start() {
        AttackInventory.GetSingleton().SetTroopHousings(StaticGameUtility.economyData.troopHousings);

		startTime = Helper.GetDebuggedTimestamp ();

		availableGold = StaticGameUtility.targetCastle.gold;
		availableMana = StaticGameUtility.targetCastle.mana;
		availableTrophy = StaticGameUtility.targetCastle.trophy;

		raidedMana = 0;
		raidedGold = 0;

		BroadcastToAllGameObjectsWithInterface<IAttackHandler> ((x, y) => {
			x.OnAttackStarted (this);
		});
		// Baseline for the half-destroyed star in GetStarCount.
		initialBuildingCount = Target.GetTargetsWithAllTags (Target.Team.Defender, new List<Target.TargetTag> { Target.TargetTag.Room }, true).Count;

		if (tutorialCinematic) {
			// Drops two whelps into the scene five seconds in for the cinematic.
			DelayThenDo (5f, () => {
				AttackInventory.AmmoConfig whelpConfig = AttackInventory.GetSingleton ().GetAmmoConfig (AerialLauncher.AmmoType.WHELP);
				GameObject newWhelp = Instantiate (whelpConfig.ammoPrefab);
				newWhelp.transform.position = new Vector3 (20, 20, 0);
				newWhelp = Instantiate (whelpConfig.ammoPrefab);
				newWhelp.transform.position = new Vector3 (20, 30, 0);
			});
		}

		foreach (var roomTarget in Target.GetTargetsWithAnyTag(Target.Team.Defender, new List<Target.TargetTag>{ Target.TargetTag.Room})) {
			var roomGenerator = roomTarget.GetGameObject ().GetComponent<ResourceGenerator> ();
			if (roomGenerator != null) {
				if (roomGenerator.resourceType == ResourceManager.ResourceType.GOLD) {
					goldInRoom [roomGenerator.gameObject] = 0;
				} else if (roomGenerator.resourceType == ResourceManager.ResourceType.MANA) {
					manaInRoom [roomGenerator.gameObject] = 0;
				}
			}
			foreach (var roomStorage in roomTarget.GetGameObject ().GetComponents<ResourceStorage> ()) {
				if (roomStorage.resourceType == ResourceManager.ResourceType.GOLD) {
					goldInRoom [roomStorage.gameObject] = 0;
				} else if (roomStorage.resourceType == ResourceManager.ResourceType.MANA) {
					manaInRoom [roomStorage.gameObject] = 0;
				}
			}
		}

		// For example, 1000 gold across 4 gold rooms gives each room 250. A room holding both a
		// generator and a storage of the same type is counted once, because the key is the room's
		// GameObject.
		avgGold = availableGold / (float)goldInRoom.Count;
		avgMana = availableMana / (float)manaInRoom.Count;

		// Keys are copied to a list because assigning through the indexer while enumerating the
		// dictionary's own key collection would invalidate the enumerator.
		foreach (var roomGO in new List<GameObject>(goldInRoom.Keys)) {
			goldInRoom [roomGO] = avgGold;
		}
		foreach (var roomGO in new List<GameObject>(manaInRoom.Keys)) {
			manaInRoom [roomGO] = avgMana;
		}
	}

	// Update is called once per frame
	void Update() {
        // Live attacker troops and in-flight projectiles; zero means nothing on the field can
        // still deal damage.
        int startingCount = Target.GetTargetsWithAnyTag(Target.Team.Attacker, new List<Target.TargetTag> { Target.TargetTag.Troop, Target.TargetTag.Projectile }).Count;

		if (tutorialCinematic) {
			// After 20 seconds with nothing left on the field, the tutorial objective is completed
			// now and again five seconds later. The flag keeps this from repeating.
			if (!tutorialFightEnded && (Helper.GetDebuggedTimestamp () - startTime) > 20 && startingCount == 0) {
				tutorialFightEnded = true;
				BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler> ((x, y) => {
					x.OnTutorialObjectiveCompleted();
				});
				DelayThenDo (5, () => {
					BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler> ((x, y) => {
						x.OnTutorialObjectiveCompleted();
					});
				});
			}

			// The cinematic never reaches the normal end checks.
			return;
		}
		if (attackEnded) {
			return;
		}

		var starCount = GetStarCount ();
		// Listeners are told only when the count rises compared with the previous frame.
		if (starCount > oldStarCount) {
			BroadcastToAllGameObjectsWithInterface<IAttackHandler> ((obj, arg) => { obj.OnStarAchieved (starCount); });
		}
		var roomCount = Target.GetTargetsWithAllTags (Target.Team.Defender, new List<Target.TargetTag> { Target.TargetTag.Room }, true).Count;
		if (roomCount == 0) {
			EndAttack (GameConfigs.Outcome.VICTORY, starCount);
		}
		// The first tutorial attack has no time limit.
		if (GetTimeLeft () <= 0 && !tutorialFirstAttack) {
			LogResult ("battle_out_of_time");
			EndAttack (GameConfigs.Outcome.OUT_OF_TIME, starCount);
		}

		// Waits five seconds after forces are first found depleted before fixing the outcome.
		if (forcesDepletedAt.HasValue && forcesDepletedAt + 5 < Helper.GetDebuggedTimestamp ()) {
			LogResult ("battle_forces_depleted");
			EndAttack (GameConfigs.Outcome.FORCES_DEPLETED, starCount);
		} else if (!ConstructionSingleton.IS_EDITOR && !forcesDepletedAt.HasValue && AttackInventory.GetSingleton().IsDepleted () && startingCount == 0 && !tutorialFirstAttack) {
			forcesDepletedAt = Helper.GetDebuggedTimestamp ();
		}

		oldStarCount = starCount;
	}

	/// <summary>
	/// Scores up to three stars: one for half or fewer rooms left, one for none left, and one for
	/// the HQ gone. With 10 initial rooms, 5 remaining gives 5/10 = 0.5 and one star; 0 remaining
	/// adds the second.
	/// </summary>
	private int GetStarCount() {
		var starCount = 0;
		var remainingRoomCount = Target.GetTargetsWithAllTags (Target.Team.Defender, new List<Target.TargetTag> { Target.TargetTag.Room }, true).Count;
		if (remainingRoomCount / (float)initialBuildingCount <= 0.5f) {
			starCount++;
		}
		if (remainingRoomCount == 0) {
			starCount++;
		}
		var hqStillStanding = Target.GetTargetsWithAllTags (Target.Team.Defender, new List<Target.TargetTag> { Target.TargetTag.Room_HQ }, true).Count > 0;
		if (!hqStillStanding) {
			starCount++;
		}
		return starCount;
	}

	private double GetTimeLeft() {
		return battleLastsSeconds - (Helper.GetDebuggedTimestamp () - startTime);
	}

	private void EndAttack(GameConfigs.Outcome outcome, int starCount) {
		// Loot is truncated to whole units before anything else, even on the cinematic path.
		raidedGold = (int)raidedGold;
		raidedMana = (int)raidedMana;
		if (tutorialCinematic) {
			return;
		}
		// Update can call this more than once in one frame, for example on victory and timeout
		// together; only the first call counts.
		if (attackEnded) {
			return;
		}
		attackEnded = true;

		// Any star turns a retreat, timeout or depleted-forces outcome into a victory.
		if (starCount > 0) {
			outcome = GameConfigs.Outcome.VICTORY;
		}

		if (outcome == GameConfigs.Outcome.VICTORY) {
			StaticGameUtility.AddResource (ResourceManager.ResourceType.GOLD, (int)raidedGold);
			StaticGameUtility.AddResource (ResourceManager.ResourceType.MANA, (int)raidedMana);
		} else {
			// Deactivating this object stops Update after a loss.
			gameObject.SetActive (false);
		}

        SaveGameStateManager.GetSingleton().SaveTroopHousingDataAfterAttack();

		if (!StaticGameUtility.targetCastle.isPve ()) {
			NetworkManager.GetSingleton ().DoEndAttack (outcome, starCount);
		}

		BroadcastToAllGameObjectsWithInterface<IAttackHandler> ((obj, arg) => { obj.OnAttackEnded(this, outcome == GameConfigs.Outcome.VICTORY); });
		if (TutorialManager.tutorialState == TutorialManager.TutorialState.FinishAttack) {
			BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler> ((x, y) => {
				x.OnTutorialObjectiveCompleted ();
			});
		}

		// Cleared last because isPve above still reads the target castle.
		StaticGameUtility.targetCastle = null;
	}

	public void Retreat() {
		// Logged after EndAttack, so the logged loot is already truncated.
		EndAttack (GameConfigs.Outcome.RETREAT, GetStarCount ());
		LogResult ("battle_retreat");
	}

	public void Return() {
		Time.timeScale = 1;
		GUIViewController.GetSingleton ().ToMain ();
	}

	private void LogResult(string message) {
		LoggingHelper.Logger.Log (message, new Dictionary<string, object> {
			{ "time_left", GetTimeLeft() },
			{ "loot_gold", raidedGold },
			{ "loot_mana", raidedMana }
		});
	}

	public void RoomDamaged (BuildingPiece piece, float damage) {
		// Only damage up to forceToEndure yields loot. With forceToEndure 100, forceTaken 120 and
		// damage 30, the overflow of 20 is removed, leaving 10.
		if (piece.forceTaken > piece.forceToEndure) {
			damage -= piece.forceTaken - piece.forceToEndure;
		}
		if (goldInRoom.ContainsKey (piece.gameObject)) {
			var storedGold = goldInRoom [piece.gameObject];
			// Loot is proportional to the share of endurance consumed: avgGold 250 with 10 damage
			// on a room with forceToEndure 100 gives 25 gold.
			var goldGot = avgGold * (damage / piece.forceToEndure);
			goldInRoom [piece.gameObject] = storedGold - goldGot;

			raidedGold += goldGot;
			BroadcastToAllGameObjectsWithInterface<ISpawnEffectHandler> ((x, y) => {
				// The effect size is one tenth of the amount looted.
				x.SpawnEffect (EffectManager.EffectType.GoldLooted, piece.transform.position, goldGot / 10f, 0); 
			});
		}
		if (manaInRoom.ContainsKey (piece.gameObject)) {
			var storedMana = manaInRoom [piece.gameObject];
			var manaGot = avgMana * (damage / piece.forceToEndure);
			manaInRoom [piece.gameObject] = storedMana - manaGot;

			raidedMana += manaGot;
			BroadcastToAllGameObjectsWithInterface<ISpawnEffectHandler> ((x, y) => {
				x.SpawnEffect (EffectManager.EffectType.ManaLooted, piece.transform.position, manaGot / 10f, 0);
			});
		}
	}
}
