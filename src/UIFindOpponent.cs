/*
 * The FindOpponent view. When it is shown it asks the server for a random opponent, or for a PvE
 * level makes the target castle from the level's construction data (a resource named by
 * levelToAttack) and goes on as when an opponent is found. A found opponent leads to the Attack
 * view, none found back to Main.
 */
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
        RequestGameView(GameViewController.GameView.Attack, GameViewController.GameViewChangeSource.System);
    }

    public void OnOpponentNotFound() {
        RequestGameView(GameViewController.GameView.Main, GameViewController.GameViewChangeSource.System);
    }
}
