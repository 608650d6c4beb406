/*
 * Button handlers that set UIFindOpponent's static target, either a given level or a random
 * opponent, and then call GUIViewController's ToFindOpponent.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectTarget : MonoBehaviour {

    public void ClickedPvEOpponent(string level) {
        UIFindOpponent.randomOpponent = false;
        UIFindOpponent.levelToAttack = level;
        ToFindOpponent();
    }

    public void ClickedRandomOpponent() {
        UIFindOpponent.randomOpponent = true;
        ToFindOpponent();
    }

    void ToFindOpponent() {
        GUIViewController.GetSingleton().ToFindOpponent();
    }

}
