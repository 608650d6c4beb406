/*
 * Shows one player info value in a Text. AmIInterestedIn filters notifications down to the
 * configured infoType, and OnPlayerInfoChanged writes the new value into the label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPlayerInfoLabel : GameViewBehaviour, IPlayerInfoChangedHandler {
    public GameViewData.PlayerInfo infoType;

    public Text label;

    private void Awake() {
        base.Awake();

        // Falls back to a Text on the same GameObject when no label is assigned.
        if (label == null) {
            label = GetComponent<Text>();
        }
    }

    public bool AmIInterestedIn(GameViewData.PlayerInfo playerInfo) {
        return playerInfo == infoType;
    }

    public void OnPlayerInfoChanged(GameViewData.PlayerInfo infoType, string oldValue, string newValue) {
        label.text = newValue;
    }
}
