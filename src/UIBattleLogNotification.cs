/*
 * Shows the notification image while the BattleLogNotification player info holds a non-empty
 * value, and hides it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattleLogNotification : GameViewBehaviour, IPlayerInfoChangedHandler
{
    public Image image;

    #region IPlayerInfoChangedHandler Members

    public bool AmIInterestedIn(GameViewData.PlayerInfo playerInfo)
    {
        return playerInfo == GameViewData.PlayerInfo.BattleLogNotification;
    }

    public void OnPlayerInfoChanged(GameViewData.PlayerInfo infoType, string oldValue, string newValue)
    {
        image.gameObject.SetActive(!string.IsNullOrEmpty(newValue));
    }
    #endregion
    void Awake()
    {
        base.Awake();
        // Falls back to an Image on the same object when none is assigned.
        if(image == null)
        {
            image = GetComponent<Image>();
        }
    }
}
