/*
 * Fills an error screen for a sync failure or a server block and decides what a tap does. Each
 * entry point sets the title, description, tap destination and countdown together. Update counts
 * the countdown down, and Continue ignores taps until it reaches zero, then restarts the game or
 * quits the app.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIOutOfSync : GameViewBehaviour, IServerBlocksHandler, IGameViewChangedHandler {
    public Text title;
    public Text description;
    public Text timeRemaining;

    public enum TapDestination {
        Nothing,
        Reconnect,
        Quit,
    };
    private TapDestination tapDestination;

    /// <summary>
    /// Seconds left before a tap is accepted; zero means a tap acts at once.
    /// </summary>
    private float tapTimer;

    private void Update() {
        if (timeRemaining.IsActive()) {
            if (tapTimer > 0) {
                tapTimer -= Time.deltaTime;
                // Shows whole seconds, so 179.6 remaining displays as 180.
                timeRemaining.text = FormatTime(Mathf.RoundToInt(tapTimer), false);
            } else {
                timeRemaining.text = GetLocalizedText("errors.tap_to_reconnect");
            }
        }
    }

    public void Continue() {
        // Taps made during a countdown do nothing.
        if (tapTimer > 0) {
            return;
        }

        // Nothing has no case, so a tap before any error has set a destination does nothing.
        switch (tapDestination) {
            case TapDestination.Reconnect:
                SyncError.RestartGame();
                break;
            case TapDestination.Quit:
                Application.Quit();
                break;
        }
    }

    public void OnGameViewChanged(GameViewController.GameView oldView, GameViewController.GameView newView, GameViewController.GameViewChangeSource source) {
        if (newView == GameViewController.GameView.ServerSyncError) {
            title.text = GetLocalizedText("errors.out_of_sync.title");
            description.text = GetLocalizedText("errors.out_of_sync.description");
            tapDestination = TapDestination.Reconnect;
            tapTimer = 0;
            // Sync errors have no wait, so the countdown label is hidden and the first tap
            // reconnects.
            timeRemaining.enabled = false;
        }
    }

    public void OnServerBlocks(MessageQueue.ServerBlocksReason reason) {
        // Any other reason leaves the current texts and tap action unchanged.
        switch (reason) {
            case MessageQueue.ServerBlocksReason.ClientTooOld:
                title.text = GetLocalizedText("errors.client_too_old.title");
                description.text = GetLocalizedText("errors.client_too_old.description");
                // For an outdated client, the tap quits the app instead of reconnecting.
                tapDestination = TapDestination.Quit;
                tapTimer = 0;
                timeRemaining.enabled = false;
                break;
            case MessageQueue.ServerBlocksReason.PlayerUnderAttack:
                title.text = GetLocalizedText("errors.player_under_attack.title");
                description.text = GetLocalizedText("errors.player_under_attack.description");
                tapDestination = TapDestination.Reconnect;
                // A 180-second wait before reconnecting; enabling the label lets Update show the
                // countdown.
                tapTimer = 180;
                timeRemaining.enabled = true;
                break;
        }
    }
}
