/*
 * Train panel for one building. OnShowTrainWindow stores the building and calls UpdateLists, which
 * fills unit entries from the trainer's allowed units and groups the training queue into per-type
 * slots. Dequeue, handed to each queue slot as its callback, and OnUnitQueued both rebuild the
 * lists, so the panel follows every queue change for the stored building. Hide closes the panel by
 * broadcasting OnHideTrainWindow to every IShowTrainWindowHandler, this one included.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UITrainWindow : GameViewBehaviour, IShowTrainWindowHandler, ITrainUnitHandler, IEnterTutorialStateHandler {

    bool showing;
    public List<UITrainUnit> units;
    public List<UIQueueUnit> queue;
    public Text roomName;
    BuildingPiece buildingPiece;

    public Text queueCapacityLabel;

    bool tutorialGoToTrain;

    void Start() {
        Hide();
    }

    //IShowTrainWindowHandler implementation
    public void OnShowTrainWindow(BuildingPiece buildingPiece) {
        showing = true;
        animator.SetBool("showing", true);
        this.buildingPiece = buildingPiece;
        UpdateLists();
        // Opening the panel after GoToTrain completes the objective once and clears the flag.
        if (tutorialGoToTrain) {
            tutorialGoToTrain = false;
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => {
                x.OnTutorialObjectiveCompleted();
            });
        }
    }

    void UpdateLists() {

        roomName.text = GetLocalizedText("building." + buildingPiece.type.ToString().ToLower() + ".name");

        // Assumes the stored building has a TroopTrainer. Entries beyond allowedUnits are hidden,
        // and allowed units beyond the entry count are not shown.
        TroopTrainer troopTrainer = buildingPiece.GetComponent<TroopTrainer>();
        for (int i = 0; i < units.Count; i++) {
            if (troopTrainer.allowedUnits.Count > i) {
                units[i].gameObject.SetActive(true);
				units[i].SetUnit(troopTrainer, troopTrainer.allowedUnits[i]);
            }
            else {
                units[i].gameObject.SetActive(false);
            }
        }

        //sort to lists
        Dictionary<AerialLauncher.AmmoType, int> unitTypeToCount = new Dictionary<AerialLauncher.AmmoType, int>();
        List<AerialLauncher.AmmoType> orderList = new List<AerialLauncher.AmmoType>();
        AerialLauncher.AmmoType[] troopingQueue = troopTrainer.trainingQueue.ToArray();
        // Groups the queue by type in order of first appearance. Example: queue [W, W, D, W] gives
        // W×3 then D×1, filling two slots.
        for (int i = 0; i < troopingQueue.Length; i++) {
            if (!unitTypeToCount.ContainsKey(troopingQueue[i])) {
                unitTypeToCount.Add(troopingQueue[i], 0);
                orderList.Add(troopingQueue[i]);
            }
            unitTypeToCount[troopingQueue[i]]++;
        }

        //UI update
        for (int i = 0; i < queue.Count; i++) {
            // Slots beyond the number of distinct types are hidden; each visible slot gets Dequeue
            // as its callback.
            if (unitTypeToCount.Count > i) {
                queue[i].gameObject.SetActive(true);
                queue[i].SetUnit(orderList[i], unitTypeToCount[orderList[i]], Dequeue);
            }
            else {
                queue[i].gameObject.SetActive(false);
            }
        }

        // The capacity label shows used over total, for example 4/10.
        queueCapacityLabel.text = "" + troopTrainer.GetUsedCapacity() + "/" + troopTrainer.capacity;
    }
	
    /// <summary>
    /// Logs the request, asks the trainer to dequeue the type, then redraws so slot counts and
    /// capacity match.
    /// </summary>
    void Dequeue(AerialLauncher.AmmoType ammoType) {
        LoggingHelper.Logger.Log("troop_dequeue", new Dictionary<string, object> { { "type", ammoType } });
        TroopTrainer troopTrainer = buildingPiece.GetComponent<TroopTrainer>();
        troopTrainer.Dequeue(ammoType);
        UpdateLists();
    }

    //UI callback
    public void Hide() {
        BroadcastToAllGameObjectsWithInterface<IShowTrainWindowHandler>((x, y) => {
            x.OnHideTrainWindow();
        });
    }

    //IShowTrainWindowHandler implementation
    public void OnHideTrainWindow() {
        showing = false;
        animator.SetBool("showing", false);
    }

    //ITrainUnitHandler
    public void OnUnitQueued(AerialLauncher.AmmoType ammoType) {
        UpdateLists();
    }

    public void BlurSnapshot() {
        BroadcastToAllGameObjectsWithInterface<ITakeBlurSnapshotHandler>((x, y) => {
            x.OnTakeBlurSnapshot();
        });
    }

    public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState) {
        if (newState == TutorialManager.TutorialState.GoToTrain) {
            tutorialGoToTrain = true;
        }
    }
}
