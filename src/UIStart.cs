/*
 * Start screen handlers: showing the view starts networking, a register request switches to the
 * Register view, finished login switches to Main, and hiding or a failed registration does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIStart : GameViewBehaviour, IGameLoginHandler, IUIGameViewHandler {

    public void OnGameViewShown() {
        NetworkManager.GetSingleton().InitNetworking();
    }

    public void OnGameViewHidden() {
    }

    public void OnRegisterShow() {
        Debug.Log("Show register");
        RequestGameView(GameViewController.GameView.Register, GameViewController.GameViewChangeSource.UI);
    }

    public void OnLoginDone() {
        RequestGameView(GameViewController.GameView.Main, GameViewController.GameViewChangeSource.UI);
    }

    public void OnRegisterFailed(string message) {
    }
}
