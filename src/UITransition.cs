/*
 * Transition overlay that shows when the old view hides and hides when the new view's UI appears,
 * in both cases only if the change asks for transition UI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UITransition : GameViewBehaviour, IViewTransitionHandler {

    void Start() {
        transform.localPosition = Vector3.zero;
    }

    public void OnHideViewUI(GameViewController.GameView view, GameViewController.GameView nextView, bool showTransitionUI) {
        if (showTransitionUI) {
            animator.SetBool("showing", showTransitionUI);
        }
    }

    public void OnDisplayNewUI(GameViewController.GameView view, GameViewController.GameView oldView, bool showTransitionUI) {
        if (showTransitionUI) {
            animator.SetBool("showing", false);
        }
    }
}
