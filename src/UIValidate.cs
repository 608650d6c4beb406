/*
 * Drives the validation overlay of the build screen. OnValidationStarted stores the validator so
 * that Update can show its progress, and OnValidationEnded plays the success or failure animation
 * and logs the outcome. Two tutorial flags decide when a tutorial objective is reported and
 * whether the back button on the success screen can be pressed. They are set from
 * OnEnterTutorialState and from a successful first castle. ConfirmCastle applies the sketch,
 * reports castle and economy changes to the save manager and returns to the main view.
 * ConfirmAndBackToBuild only returns to building.
 */
using UnityEngine.UI;

/// <summary>
/// Handles the UI transition when validation begins and ends.
/// </summary>
public class UIValidate : GameViewBehaviour, IValidationHandler, IEnterTutorialStateHandler
{
    public Image progressSlider;
    public Text waitingLabel;

    private bool validating;

    /// <summary>
    /// Set by OnValidationStarted. Update reads progressDone from it only while validating is true.
    /// </summary>
    private ConstructionValidator validator;

    // The button on the success screen to go back to the build state.
    public Button successBackButton;

    // True while at any point during the tutorial after the player has built their first castle.
    private bool tutorialReturnToMain = false;

    // True while waiting for the player to build their first castle.
    private bool tutorialAttemptCastle = false;

    /// <summary>
    /// Called when a validation ends.
    /// </summary>
    /// <param name="validator">Validator.</param>
    /// <param name="successful">If set to <c>true</c> successful.</param>
    public void OnValidationEnded(ConstructionValidator validator, bool successful)
    {
        // Clearing the flag first stops Update from reading the validator's progress again.
        validating = false;
        animator.SetTrigger(successful ? "success" : "failure");

        // During the return-to-main phase, any outcome, success or failure, completes the current
        // objective.
        if (tutorialReturnToMain)
        {
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>(
                (x, y) => x.OnTutorialObjectiveCompleted()
            );
        }

        // The first tutorial castle counts only when it passes. The back button then stays locked,
        // and the flow switches to the return-to-main phase. A failed attempt unlocks the button
        // so that the player can go back and rebuild.
        if (tutorialAttemptCastle && successful)
        {
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>(
                (x, y) => x.OnTutorialObjectiveCompleted()
            );

            successBackButton.interactable = false;
            tutorialReturnToMain = true;
            tutorialAttemptCastle = false;
        }
        else if (tutorialAttemptCastle) {
            successBackButton.interactable = true;
        }

        LoggingHelper.Logger.Log("validation_ended", 
            new System.Collections.Generic.Dictionary<string, object>()
            {
                { "outcome", successful }
            }
        );
    }

    /// <summary>
    /// Called when validation began.
    /// </summary>
    /// <param name="validator">Validator.</param>
    public void OnValidationStarted(ConstructionValidator validator)
    {

        LoggingHelper.Logger.Log("validation_started");


        validating = true;
        this.validator = validator;
    }

    void Update()
    {
        // With no validation running, the bar is emptied and the waiting label is shown instead.
        if (validating)
        {
            progressSlider.fillAmount = validator.progressDone;
            waitingLabel.enabled = false;
        }
        else
        {
            progressSlider.fillAmount = 0f;
            waitingLabel.enabled = true;
        }
    }

    public void ConfirmCastle()
    {
        LoggingHelper.Logger.Log("validation_confirmed_and_save");

        // The sketch is applied before the castle and economy changes are reported, and only then
        // is the main view requested.
        StaticGameUtility.ApplySketch();
        SaveGameStateManager.GetSingleton().OnCastleChanged(true);
        SaveGameStateManager.GetSingleton().OnEconomyChanged(true);
        RequestGameView(GameViewController.GameView.Main, GameViewController.GameViewChangeSource.UI);

        // Confirming completes the return-to-main objective once. Clearing the flag keeps later
        // confirms from reporting it again.
        if (tutorialReturnToMain) {
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>(
                (x, y) => x.OnTutorialObjectiveCompleted()
            );
            tutorialReturnToMain = false;
        }
    }

    public void ConfirmAndBackToBuild()
    {
        LoggingHelper.Logger.Log("validation_confirmed_back_to_build");

        RequestGameView(GameViewController.GameView.Build, GameViewController.GameViewChangeSource.UI);
    }

    /// <summary>
    /// Every tutorial state sets the back button. It is locked for ReturnToMain, BuildNest and
    /// VerifyAgain, and unlocked for all other states. BuildNest also begins waiting for the first
    /// successful castle.
    /// </summary>
    public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState)
    {
        if (newState == TutorialManager.TutorialState.ReturnToMain) {
            successBackButton.interactable = false;
            tutorialReturnToMain = true;
        } else if (newState == TutorialManager.TutorialState.BuildNest) {
            tutorialAttemptCastle = true;
            successBackButton.interactable = false;
        } else if (newState == TutorialManager.TutorialState.VerifyAgain){
            successBackButton.interactable = false;
        } else {
            successBackButton.interactable = true;
        }
    }
}
