/*
 * Runs the register screen. It keeps the typed username, broadcasts a register request and locks
 * the button while waiting. A failure logs the message and shows a dialog whose OK button unlocks
 * it again; a finished login switches to the main view.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIRegister : GameViewBehaviour, IGameLoginHandler, IUIGameViewHandler
{
    [HideInInspector]
    public string username;

    public Button registerButton;

    /// <summary>
    /// Id of the open failure dialog, which CloseDialog uses to hide it.
    /// </summary>
    int dialogId;

    public void OnGameViewShown() { }
    public void OnGameViewHidden() { }

    public void OnRegisterShow()
    {
    }

    public void OnUserNameChanged(string name)
    {
        username = name;
    }

    public void OnRegisterClicked()
    {
        // Stays disabled until CloseDialog re-enables it, which blocks repeat requests.
        registerButton.interactable = false;
        BroadcastToAllGameObjectsWithInterface<IGameRegisterHandler>((x, y) => x.OnRegister(username));
    }

    public void OnRegisterFailed(string message)
    {
        LoggingHelper.Logger.Log("register_failed", new Dictionary<string, object>()
            {
                { "message", message },
            });
        // The failure message is used as a localization key.
        dialogId = ShowDialogWindow(GetLocalizedText(message),
            new List<DialogButton>{
                new DialogButton(GetLocalizedText("start.register.fail.ok"), CloseDialog, true)
            },
            false,
            null
        );
    }

    void CloseDialog()
    {
        // Re-enables the button before closing, so the user can try again.
        registerButton.interactable = true;
        HideDialogWindow(dialogId);
    }

    public void OnLoginDone()
    {
        LoggingHelper.Logger.Log("register_done");
        RequestGameView(GameViewController.GameView.Main, GameViewController.GameViewChangeSource.UI);
    }
}
