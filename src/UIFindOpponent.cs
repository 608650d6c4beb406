/*
 * The FindOpponent view. When it is shown it asks the server for a random opponent, or for a PvE
 * level makes the target castle from the level's construction data (a resource named by
 * levelToAttack) and goes on as when an opponent is found. A found opponent leads to the Attack
 * view, none found back to Main. From the FindOpponent view that waits until the FindOpponent scene
 * is in: the view can be shown before that scene has loaded, and loading it ends the view
 * controller that came before.
 */
using System.Collections;
using UnityEngine;

public class UIFindOpponent : GameViewBehaviour, IUIGameViewHandler, IFindOpponentHandler {
    public static bool randomOpponent;
    public static string levelToAttack;

    public void OnGameViewShown() {
        if (randomOpponent) {
            NetworkManager.GetSingleton().DoStartAttack();
            return;
        }

        TextAsset level = Resources.Load(levelToAttack) as TextAsset;
        StaticGameUtility.targetCastle = new StaticGameUtility.PveCastleToAttack();
        StaticGameUtility.targetCastle.data = SaveGameStateManager.ParseStringToConstructionData(level.text);

        BroadcastToAllGameObjectsWithInterface<IFindOpponentHandler>((x, y) => x.OnOpponentFound());
    }

    public void OnGameViewHidden() {
    }

    public void OnOpponentFound() {
        StartCoroutine(WhenSceneIsIn(GameViewController.GameView.Attack));
    }

    public void OnOpponentNotFound() {
        StartCoroutine(WhenSceneIsIn(GameViewController.GameView.Main));
    }

    IEnumerator WhenSceneIsIn(GameViewController.GameView next) {
        while (currentGameView == GameViewController.GameView.FindOpponent
            && (GUIViewController.GetSingleton() == null || GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.FIND_OPPONENT))
            yield return null;
        RequestGameView(next, GameViewController.GameViewChangeSource.System);
    }
}
