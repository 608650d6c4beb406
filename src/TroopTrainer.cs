/*
 * Trains troops from a queue for one building and moves each finished troop into housing. Train
 * pays mana through ResourceManager, then QueueTroop adds the type if its size fits capacity,
 * placing it next to others of the same type. Update, in the main view only, runs the head item:
 * trainingStarted holds its start time, or positive infinity while it waits for housing room, and
 * trainingTimeForCurrent holds its duration, or 0 when nothing is prepared. A static list of
 * trainers blocked by full housing sets troopHousingsFull for all trainers. Completion carries
 * leftover time forward, so time spent away finishes several items at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TroopTrainer : BuildingFeature {
	public Sprite trainIcon;
	public GameObject trainingDialogPrefab;
	private GameObject trainingDialog;

	/// <summary>
	/// Positive infinity means the head item is paused until a housing has room.
	/// </summary>
	public double trainingStarted = 0;
	public int capacity;

	/// <summary>
	/// 0 means no item is prepared, which makes Update call StartTraining.
	/// </summary>
	public float trainingTimeForCurrent;
	public List<AerialLauncher.AmmoType> trainingQueue = new List<AerialLauncher.AmmoType>();
	public List<AerialLauncher.AmmoType> allowedUnits = new List<AerialLauncher.AmmoType>();

	public static bool troopHousingsFull = false;
	/// <summary>
	/// Trainers whose head troop has no housing room; a non-empty list sets troopHousingsFull.
	/// </summary>
	private static List<TroopTrainer> cantTrainNewUnits = new List<TroopTrainer>();
	
	private void Init() {
		int currentLevel = GetBuilding().buildingLevel;
		
        TrainingConfigurations.SetConfigs(this, currentLevel);
	}

    public override bool OnClick() {
        return false;
    }

    override public void AfterConstructed() {
        Init();
    }

    override public void StartConstruction() {
        Init();
    }

    override public void OnUpgradeFinished() {
        base.OnUpgradeFinished();
        Init();
        // Restarts the current item's timer from the end of the upgrade.
        trainingStarted = Helper.GetDebuggedTimestamp();
    }

    public void SetupTraining(List<AerialLauncher.AmmoType> queue) {
        foreach (var item in queue) {
            trainingQueue.Add(item);
        }
        if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.MAIN) {
            // Outside the main view the duration is left unset, and Update prepares it later.
            PrepareNextItem();
        }
    }

    public void ShowTrainingWindow() {
    }

    public void Train(AerialLauncher.AmmoType type) {
        if (allowedUnits.Contains(type)) {
            var cTrainedConfig = Configurations.GetSingleton().GetBaseTrainedConfigurations(type, UpgradeManager.GetSingleton().GetTroopLevel(type));
            // DoTrain runs only after the mana spend finishes, possibly after a crystal prompt.
            ResourceManager.GetSingleton().AsyncTryConsumeResource(ResourceManager.ResourceType.MANA, cTrainedConfig.cost, x => {
                DoTrain(x, type);
            });
        }
    }

    private void DoTrain(bool successful, AerialLauncher.AmmoType type) {
        if (successful) {
            QueueTroop(type);

            GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<ITrainUnitHandler>((x, y) => {
                x.OnUnitQueued(type);
            });
            LoggingHelper.Logger.Log("train_troop", new Dictionary<string, object> {
                                                { "troop_type" , type.ToString() },
                                            });
        }
    }

    public void Dequeue(AerialLauncher.AmmoType type) {
        for (int i = 0; i < trainingQueue.Count; i++) {
            if (trainingQueue.ElementAt(i) == type) {
                trainingQueue.RemoveAt(i);
                if (trainingQueue.Count == 0) {
                    // With the queue emptied, the next queued item makes Update start timing
                    // afresh.
                    trainingTimeForCurrent = 0;
                }
                SaveGameStateManager.GetSingleton().OnEconomyChanged();
                break;
            }
        }
    }

    public bool HasRoomToTrain(AerialLauncher.AmmoType type) {
        int used = 0;
        foreach (var t in trainingQueue) {
            var cTrainedConfig = Configurations.GetSingleton().GetBaseTrainedConfigurations(t, UpgradeManager.GetSingleton().GetTroopLevel(t));
            used += cTrainedConfig.size;
        }

        {
            var cTrainedConfig = Configurations.GetSingleton().GetBaseTrainedConfigurations(type, UpgradeManager.GetSingleton().GetTroopLevel(type));
            // Example: capacity 20, queued sizes 5 + 5, new size 10 gives 20 ≤ 20, so it fits.
            if (used + cTrainedConfig.size <= capacity) {
                return true;
            }
        }
        return false;
    }

    public int GetUsedCapacity() {
        int used = 0;
        foreach (var t in trainingQueue) {
            var cTrainedConfig = Configurations.GetSingleton().GetBaseTrainedConfigurations(t, UpgradeManager.GetSingleton().GetTroopLevel(t));
            used += cTrainedConfig.size;
        }
        return used;
    }

    private void QueueTroop(AerialLauncher.AmmoType type) {
        if (HasRoomToTrain(type)) {

            var cTrainedConfig = Configurations.GetSingleton().GetBaseTrainedConfigurations(type, UpgradeManager.GetSingleton().GetTroopLevel(type));
            // Inserting at the first match keeps equal types together: adding A to [A, B] gives
            // [A, A, B], while adding C gives [A, B, C].
            var firstOccurenceIndex = trainingQueue.ToList().IndexOf(type);
            if (firstOccurenceIndex < 0) {
                trainingQueue.Add(type);
            } else {
                List<AerialLauncher.AmmoType> tempList = trainingQueue.ToList();
                tempList.Insert(firstOccurenceIndex, type);
                trainingQueue = new List<AerialLauncher.AmmoType>(tempList);
            }
            SaveGameStateManager.GetSingleton().OnEconomyChanged();
            LoggingHelper.Logger.Log("train_troop_queued", new Dictionary<string, object> {
                                                { "type" , type }
                                            });
        }
    }

    private void StartTraining() {
        // Without housing room the item waits; Update resumes it once a housing has room.
        if (TroopHousing.HasRoom(trainingQueue[0])) {
            trainingStarted = Helper.GetDebuggedTimestamp();
            PrepareNextItem();
        } else {
            trainingStarted = double.PositiveInfinity;
        }
    }

    private void PrepareNextItem() {
        if (trainingQueue.Count <= 0) {
            return;
        }
        AerialLauncher.AmmoType type = trainingQueue[0];
        var cTrainedConfig = Configurations.GetSingleton().GetBaseTrainedConfigurations(type, UpgradeManager.GetSingleton().GetTroopLevel(type));
        // The head item's duration comes from its config at the troop's current level.
        trainingTimeForCurrent = cTrainedConfig.buildingTime.ToInt();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Removes this trainer from the blocked list so a destroyed trainer leaves
        // troopHousingsFull clear.
        if (cantTrainNewUnits.Contains(this)) {
            cantTrainNewUnits.Remove(this);
        }
    }

    void Update() {
        
        if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.MAIN) {
            return;
        }

        if (trainingQueue.Count > 0) {
            if (!TroopHousing.HasRoom(trainingQueue[0])) {
                if (!cantTrainNewUnits.Contains(this)) {
                    cantTrainNewUnits.Add(this);
                }
            } else {
                if (cantTrainNewUnits.Contains(this)) {
                    cantTrainNewUnits.Remove(this);
                }
            }
        } else if (cantTrainNewUnits.Contains(this)) {
            cantTrainNewUnits.Remove(this);
        }

        // Every trainer rewrites this flag, so it reflects the list after the last Update of the
        // frame.
        troopHousingsFull = cantTrainNewUnits.Count > 0;

        if (trainingQueue.Count == 0) {
            return;
        }
        
        double timestamp = Helper.GetDebuggedTimestamp();

        // The housing flag is kept current during an upgrade, but no timing happens.
        if (isUpgrading) {
            return;
        }

        if (trainingTimeForCurrent == 0 && trainingQueue.Count > 0) {
            StartTraining();
        }

        // Resumes a paused item from now, so time spent waiting for room does not count toward
        // training.
        if (trainingStarted == double.PositiveInfinity && TroopHousing.HasRoom(trainingQueue[0])) {
            trainingStarted = timestamp;
            PrepareNextItem();
        }

        // A paused item stays incomplete, since infinity plus the duration never drops below a
        // timestamp.
        if (trainingStarted + trainingTimeForCurrent < timestamp) {
            AerialLauncher.AmmoType t = trainingQueue[0];
			trainingQueue.RemoveAt(0);
			
            TroopHousing.House(t);
            LoggingHelper.Logger.Log("train_troop_completed", new Dictionary<string, object> {
                                                { "type" , t }
                                            });
            if (trainingQueue.Count > 0 && TroopHousing.HasRoom(trainingQueue[0])) {
                // Advancing the start by the finished duration keeps the surplus; the recursive
                // Update then finishes further items whose time has also passed. Example: three
                // 60-second items after 200 seconds complete at 60, 120 and 180.
                trainingStarted += trainingTimeForCurrent;
                PrepareNextItem();
                Update();
            } else {
                trainingTimeForCurrent = 0;
                // With nothing left or no room, the trainer goes idle and waits.
                trainingStarted = double.PositiveInfinity;
            }
            SaveGameStateManager.GetSingleton().OnEconomyChanged();
        }
    }
    public double GetTimeLeft() {
        double timeLeft = 0;

        if (trainingStarted != double.PositiveInfinity && trainingTimeForCurrent > 0) {
            // Remaining time of the head item, counted only while it is running and prepared.
            timeLeft = trainingStarted + trainingTimeForCurrent - Helper.GetDebuggedTimestamp();
        }

        // The head is skipped only when it is prepared and already counted; otherwise every queued
        // item adds its full duration.
        bool isFirst = trainingTimeForCurrent > 0;
        foreach (var t in trainingQueue) {
            if (isFirst) {
                isFirst = false;
                continue;
            }
            var cTrainedConfig = Configurations.GetSingleton().GetBaseTrainedConfigurations(t, UpgradeManager.GetSingleton().GetTroopLevel(t));
            timeLeft += cTrainedConfig.buildingTime.ToInt();
        }
        return timeLeft;
    }
}
