/*
 * Shows the amount of a picked crystal bunch over the place where it was picked. HudController
 * takes the hud back into its pool after 0.8 s; the hud hides itself after the same time.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICrystalHud : GameViewBehaviour {
    const float showSeconds = 0.8f;

    public Text amountLabel;

    float shownAt;

    public void OnCrystalPickUp(int amount, Transform bunchTransform) {
        amountLabel.text = "+" + amount;
        AnchorUIElementToWorldSpace(transform, bunchTransform);
        shownAt = Time.time;
    }

    void Update() {
        if (Time.time - shownAt >= showSeconds) {
            gameObject.SetActive(false);
        }
    }
}
