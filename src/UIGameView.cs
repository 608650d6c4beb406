/*
 * The root of one UI view. When its view is displayed it enables the Graphics under it (but not
 * those on objects marked DontEnableGraphicOnShowGameView) and tells its hierarchy that the view
 * and its elements are shown; when its view is hidden it tells its hierarchy and disables them.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameView : GameViewBehaviour, IViewTransitionHandler {
    public GameViewController.GameView gameView;

    public void OnDisplayNewUI(GameViewController.GameView view, GameViewController.GameView oldView, bool showTransitionUI) {
        if (view != gameView)
            return;

        SetGraphicsEnabled(true);
        BroadcastToHierarchy<IUIGameViewHandler>(gameObject, (x, y) => x.OnGameViewShown());
        BroadcastToHierarchy<IShowUIElementHandler>(gameObject, (x, y) => x.OnUIElementShown());
    }

    public void OnHideViewUI(GameViewController.GameView view, GameViewController.GameView nextView, bool showTransitionUI) {
        if (view != gameView)
            return;

        BroadcastToHierarchy<IUIGameViewHandler>(gameObject, (x, y) => x.OnGameViewHidden());
        SetGraphicsEnabled(false);
    }

    void SetGraphicsEnabled(bool show) {
        foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true)) {
            if (show && graphic.GetComponent<DontEnableGraphicOnShowGameView>() != null)
                continue;
            graphic.enabled = show;
        }
    }
}
