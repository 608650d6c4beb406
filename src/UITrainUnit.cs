/*
 * One trainable unit entry. SetUnit reads the unit's configuration at its current upgrade level to
 * show cost, time and localized text, and remembers the trainer and type. Train queues that type
 * on the trainer, so it must follow SetUnit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UITrainUnit : GameViewBehaviour, IEnterTutorialStateHandler {
    public Text unitName;
    public Text cost;
    public Text time;
    public Text description;
	public Button trainButton;
    TroopTrainer troopTrainer;
    AerialLauncher.AmmoType ammoType;
    bool tutorialized;

    public void SetUnit(TroopTrainer troopTrainer, AerialLauncher.AmmoType ammoType) {
        Configurations.BaseTrainedConfiguration unitConfiguration = Configurations.GetSingleton().GetBaseTrainedConfigurations(ammoType, UpgradeManager.GetSingleton().GetTroopLevel(ammoType));
        this.troopTrainer = troopTrainer;
        this.ammoType = ammoType;
        cost.text = "" + unitConfiguration.cost;
		unitName.text = GetLocalizedText("unit." + ammoType.ToString ().ToLower () + ".name");
        time.text = "" + FormatTime(unitConfiguration.buildingTime.ToInt());
        description.text = GetLocalizedText("unit." + ammoType.ToString ().ToLower () + ".description");
    }

    public void Train() {
        // Entering TrainWhelps marks this entry. The first Train after that completes the tutorial
        // objective once and reports a castle change with false, then trains as usual.
        if (tutorialized) {
            tutorialized = false;
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => {
                x.OnTutorialObjectiveCompleted();
            });
            SaveGameStateManager.GetSingleton().OnCastleChanged(false);
        }
        troopTrainer.Train(ammoType);
    }

    public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState) {
        if (newState == TutorialManager.TutorialState.TrainWhelps) {
            tutorialized = true;
        }
    }
}
