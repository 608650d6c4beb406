/*
 * Shows the amount of a picked crystal bunch over the place where it was picked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICrystalHud : GameViewBehaviour {
    public Text amountLabel;

    public void OnCrystalPickUp(int amount, Transform bunchTransform) {
        amountLabel.text = "+" + amount;
        AnchorUIElementToWorldSpace(transform, bunchTransform);
    }
}
