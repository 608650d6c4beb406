/*
 * Fills the results screen when an attack ends: the victory or defeat loot panel, animation
 * trigger and localized headline. Stars are reflected through silver and gold flags. In the
 * tutorial's AttackResult state, its continue action reports the objective done.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAttackResults : GameViewBehaviour, IAttackHandler
{
    public Text resultLabel, descriptionLabel;
    public GameObject victoryLootDialog, lostLootDialog;
    public Text coinCount, manaCount;
    int stars;

    #region IAttackHandler Members

    public void OnAttackStarted(AttackManager attackManager)
    {
    }

    public void OnAttackEnded(AttackManager attackManager, bool victory)
    {
        // Loot counts are written only on victory; after a defeat the texts keep earlier values,
        // but their panel is hidden.
        if (victory)
        {
            coinCount.text = attackManager.raidedGold.ToString();
            manaCount.text = attackManager.raidedMana.ToString();
        }
        victoryLootDialog.SetActive(victory);
        lostLootDialog.SetActive(!victory);
        animator.SetTrigger(victory ? "victory" : "defeat");

        resultLabel.text = victory ? GetLocalizedText("attack_results.victory") : GetLocalizedText("attack_results.defeat");
        descriptionLabel.text = string.Empty; 
    }
    #endregion
    public void OnStarAchieved(int stars)
    {
        this.stars = stars;
        // There is no bronze flag here, so one star leaves both flags off.
        animator.SetBool("silver", stars >= 2);
        animator.SetBool("gold", stars >= 3);
    }
    /// <summary>
    /// Does nothing outside the AttackResult state.
    /// </summary>
    public void TutorialContinue()
    {
        if(TutorialManager.tutorialState == TutorialManager.TutorialState.AttackResult)
        {
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => x.OnTutorialObjectiveCompleted());
        }
    }
}
