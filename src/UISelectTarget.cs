/*
 * Handles the target choice buttons. Each first checks CanAttack, which passes under IS_EDITOR or
 * when the economy data lists at least one troop housing. On failure it logs and fires the no_ammo
 * animation; otherwise it sets the static opponent choice on UIFindOpponent, logs it and requests
 * the FindOpponent view.
 */
using UnityEngine;
using System.Collections.Generic;

public class UISelectTarget : GameViewBehaviour {
    public void SelectPVETarget(string level) {
        if (!CanAttack()) {
            LoggingHelper.Logger.Log("attacking_no_ammo", new Dictionary<string,object> { { "target", "pve" } });
            animator.SetTrigger("no_ammo");
            return;
        }
        UIFindOpponent.randomOpponent = false;
        UIFindOpponent.levelToAttack = level;
        LoggingHelper.Logger.Log("attacking_pve_level", new Dictionary<string, object> { { "level", level } });
        RequestGameView(GameViewController.GameView.FindOpponent, GameViewController.GameViewChangeSource.UI);
    }

    public void SelectPVPTarget() {
        if (!CanAttack()) {
            LoggingHelper.Logger.Log("attacking_no_ammo", new Dictionary<string,object> { { "target", "pvp" } });
            animator.SetTrigger("no_ammo");
            return;
        }
        LoggingHelper.Logger.Log("attacking_pvp_level");
        // PVP leaves levelToAttack as the last PVE choice set it; only randomOpponent changes.
        UIFindOpponent.randomOpponent = true;
        RequestGameView(GameViewController.GameView.FindOpponent, GameViewController.GameViewChangeSource.UI);
    }

    private bool CanAttack() {
        if (ConstructionSingleton.IS_EDITOR) {
            return true;
        }
        var housings = StaticGameUtility.economyData.troopHousings;
        
        return housings.Count > 0;
    }
}
