/*
 * Shows the inspect panel for a selected building. OnDisplayInspectRoom fills in the name, level,
 * description, upgrade cost and time, train button state, housed troop counts and a warning, then
 * raises the animator's showing flag. Upgrade, Train and Hide are UI callbacks that act on the
 * building stored by the last display call. Each closes the panel by broadcasting
 * OnHideInspectRoom to every IInspectRoomHandler, this window included. Entering the GoToTrain
 * tutorial state sets a flag, and the next inspection of a nest then completes the current
 * tutorial objective.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIRoomInspectWindow : GameViewBehaviour, IInspectRoomHandler, IEnterTutorialStateHandler {

    public Text roomName;
    public Text roomDescription;
    public Text roomLevel;
    public Button upgradeButton;
    public Button trainButton;
    public Image sprite;
    public GameObject upgradeRoot;
    public Text upgradeTime;
    public Text upgradeCost;
    /// <summary>
    /// Building from the last OnDisplayInspectRoom call; Upgrade and Train act on it, so they
    /// assume a display call came first.
    /// </summary>
    BuildingPiece currentBuildingPiece;

    public GameObject housingRoot;
    public List<UIQueueUnit> housingUnits;
    public Text housingCapacity;

    public Image goldIcon;
	public Image manaIcon;

	public Text problemLabel;

    bool tutorialGoToTrain;

    void Start() {
        Hide();
    }

    public void Hide() {
        BroadcastToAllGameObjectsWithInterface<IInspectRoomHandler>((x, y) => {
            x.OnHideInspectRoom();
        });
    }

	//IInspectRoomHandler
	public void OnDisplayInspectRoom(BuildingPiece buildingPiece) {
		currentBuildingPiece = buildingPiece;
        roomName.text = GetLocalizedText("building." + buildingPiece.type.ToString().ToLower() + ".name");
        int levelLimit = ConstructionSingleton.GetSingleton().GetBuildingLevelLimit(buildingPiece.type);
        // Upgrade is offered only below the type's level limit, when no upgrade is running and,
        // for buildings with a TroopTrainer, when its training queue is empty. Example: a level 2
        // building with limit 3, idle and with an empty queue, gets an active button, and costs
        // are read for level 3.
        upgradeButton.interactable = buildingPiece.buildingLevel < levelLimit 
            && !buildingPiece.isUpgrading 
            && (buildingPiece.GetComponent<TroopTrainer>() == null 
            || buildingPiece.GetComponent<TroopTrainer>().trainingQueue.Count == 0);
        if (upgradeButton.interactable) {
	        Configurations.BuildingConfiguration buildingConfiguration = Configurations.GetSingleton().
				        GetBuildingConfigurations(buildingPiece.type, buildingPiece.buildingLevel+1);
            upgradeRoot.SetActive(true);
            upgradeCost.text = "" + buildingConfiguration.buildingCost;
			// Cost text colour and icon follow the cost resource; a resource other than gold or
			// mana leaves the colour unchanged and hides both icons.
			if(buildingConfiguration.costResource == ResourceManager.ResourceType.GOLD)
				DyeToGold(upgradeCost);
			else if(buildingConfiguration.costResource == ResourceManager.ResourceType.MANA)
				DyeToMana(upgradeCost);

			goldIcon.enabled = buildingConfiguration.costResource == ResourceManager.ResourceType.GOLD;
			manaIcon.enabled = buildingConfiguration.costResource == ResourceManager.ResourceType.MANA;

			upgradeTime.text = "" + FormatTime(Configurations.GetSingleton().
				        GetBuildingConfigurations(buildingPiece.type, buildingPiece.buildingLevel+1).buildingTime.ToInt());
        }
        else {
            upgradeRoot.SetActive(false);
        }

		// The train button is shown only on trainers and is clickable only when the building is
		// built and not upgrading.
		trainButton.gameObject.SetActive(buildingPiece.GetComponent<TroopTrainer>() != null);
        trainButton.interactable = !buildingPiece.isUpgrading && buildingPiece.isBuilt;

        animator.SetBool("showing", true);
        roomDescription.text = GetLocalizedText("building." + buildingPiece.type.ToString().ToLower() + ".description");
        roomLevel.text = "" + buildingPiece.buildingLevel;
        TroopHousing troopHousing = buildingPiece.GetComponent<TroopHousing>();
        housingRoot.SetActive(troopHousing != null);
        // Counts housed troops per type so each slot shows one type with its count. Example:
        // housed [A, A, B] fills two slots with A×2 and B×1 and hides the rest; housingUnits needs
        // at least as many slots as there are distinct types.
        if (troopHousing != null) {
            //get unit types
            Dictionary<AerialLauncher.AmmoType, int> units = new Dictionary<AerialLauncher.AmmoType, int>();
            for (int i = 0; i < troopHousing.housedTroops.Count; i++) {
                if (!units.ContainsKey(troopHousing.housedTroops[i])) {
                    units.Add(troopHousing.housedTroops[i], 0);
                }
                units[troopHousing.housedTroops[i]]++;
            }
            int slot = 0;
            foreach (KeyValuePair<AerialLauncher.AmmoType, int> unit in units) {
                housingUnits[slot].gameObject.SetActive(true);
                housingUnits[slot++].SetUnit(unit.Key, unit.Value, null);
            }
            for (int i = slot; i < housingUnits.Count; i++) {
                housingUnits[i].gameObject.SetActive(false);
            }
            housingCapacity.text = "" + troopHousing.GetHousedCount() + "/" + troopHousing.capacity;
        }

		// The full-housing warning depends on a static flag shared by all trainers and appears
		// only when the inspected building is a trainer; otherwise the label is cleared.
		if (buildingPiece.GetComponent<TroopTrainer>() != null && TroopTrainer.troopHousingsFull) {
			problemLabel.text = GetLocalizedText("main.inspect.cannot_build_more_troops");
		}
		else
			problemLabel.text = "";

        // The flag is cleared after firing, so the objective completes once per entry into
        // GoToTrain.
        if (tutorialGoToTrain && buildingPiece.type == BuildingPiece.BuildingType.NEST) {
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => {
                x.OnTutorialObjectiveCompleted();
            });
            tutorialGoToTrain = false;
        }
	}

    public void OnHideInspectRoom() {
        animator.SetBool("showing", false);
    }

    public void Upgrade() {
        currentBuildingPiece.Upgrade();
        BroadcastToAllGameObjectsWithInterface<IInspectRoomHandler>((x,y) => {
            x.OnHideInspectRoom();
        });
    }

    public void Train() {
        BroadcastToAllGameObjectsWithInterface<IShowTrainWindowHandler>((x, y) => {
            x.OnShowTrainWindow(currentBuildingPiece);
        });
        // The train window is opened for the stored building before this panel is closed.
        Hide();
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
