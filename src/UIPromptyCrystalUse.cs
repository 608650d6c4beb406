/*
 * Drives a prompt that offers crystals to cover a missing amount of gold or mana.
 * OnPromptCrystalUsage stores the amount, type and caller's callback, asks blur handlers for a
 * snapshot and shows the panel. SpendCrystals or OnHideCrystalPrompt later passes that same
 * callback to ResourceManager and hides the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPromptyCrystalUse : GameViewBehaviour, ICrystalUseHandler
{

    public GameObject coinObject;
    public GameObject manaObject;
    public Text coinCount;
    public Text manaCount;

    public Text crystalCountText;

    int resourceCount;

    ResourceManager.ResourceType resourceType;

    /// <summary>
    /// Holds the callback from the last prompt; each new prompt overwrites it.
    /// </summary>
    Action<bool> callback;

    public void SpendCrystals()
    {
        // Uses the amount lacking, not the crystal count, together with the stored type.
        ResourceManager.GetSingleton().UseCrystals(resourceCount, resourceType, callback);
        animator.SetBool("showing", false);
    }

    public void OnHideCrystalPrompt()
    {
        ResourceManager.GetSingleton().CancelCrystals(callback);
        animator.SetBool("showing", false);
    }

    public void OnPromptCrystalUsage(
        int crystalCount, int amountOfResourcesLacking, ResourceManager.ResourceType type, Action<bool> callback)
    {
        this.callback = callback;
        BroadcastToAllGameObjectsWithInterface<ITakeBlurSnapshotHandler>((x, y) => x.OnTakeBlurSnapshot());
        animator.SetBool("showing", true);
        resourceCount = amountOfResourcesLacking;
        resourceType = type;
        crystalCountText.text = crystalCount.ToString();
        // Only GOLD and MANA switch the icons; for any other type both objects keep their previous
        // state.
        if (type == ResourceManager.ResourceType.GOLD)
        {
            coinObject.SetActive(true);
            manaObject.SetActive(false);
            coinCount.text = amountOfResourcesLacking.ToString();
        }
        else if (type == ResourceManager.ResourceType.MANA)
        {
            coinObject.SetActive(false);
            manaObject.SetActive(true);
            manaCount.text = amountOfResourcesLacking.ToString();
        }
    }
}
