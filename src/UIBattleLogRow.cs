/*
 * Fills one battle log row from a log line: attacker, stolen gold and mana, time since the attack,
 * a badge for new entries and a win or loss sign.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattleLogRow : GameViewBehaviour {

    public Text attackerName, stolenGold, stolenMana, attackHappenedAgo;
    public Image signVictory, signLost;

    public GameObject notification;


    public void SetBattleLog(StaticGameUtility.BattleLogLine line)
    {
        attackerName.text = line.attackerName;
        stolenGold.text = line.stolenGold.ToString();
        stolenMana.text = line.stolenMana.ToString();
        // Age is the current timestamp minus the line's timestamp, each truncated to int before
        // subtracting, then formatted by FormatTime.
        attackHappenedAgo.text = FormatTime ((int)Helper.GetTimestamp() - (int)line.timestamp, true);
        notification.SetActive(line.isNew);
        // Only LOSS shows the lost sign; every other outcome shows the victory sign.
        if (line.outcome == gameConfig.GameConfigs.Outcome.LOSS)
        {
            signVictory.gameObject.SetActive(false);
            signLost.gameObject.SetActive(true);
        }
        else
        {
            signVictory.gameObject.SetActive(true);
            signLost.gameObject.SetActive(false);
        }
    }
}
