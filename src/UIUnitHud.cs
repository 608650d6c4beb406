/*
 * Floats a health bar above one soldier. SetUnit binds the soldier, and each frame Update turns
 * the damage taken into a fill amount, a bar colour and an injured animation flag, then pins the
 * HUD to the soldier.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUnitHud : GameViewBehaviour
{
    private SoldierBaseController soldier;
    public Image bar;
    public Gradient healthGradient;

    internal void SetUnit(SoldierBaseController soldier)
    {
        this.soldier = soldier;
    }

    void Update()
    {
        if (soldier == null)
        {
            return;
        }
        
        // The fraction of health left. For example, forceTaken 30 of healthPoints 120 gives 0.75,
        // and the gradient is then sampled at 0.25.
        float value = 1f - (soldier.forceTaken / soldier.healthPoints);

        animator.SetBool("injured", value < 1f);
        
        bar.fillAmount = value;
        bar.color = healthGradient.Evaluate(1f - value);

        AnchorUIElementToWorldSpace(transform, soldier.transform, 0f, 100f, 0.2f, 1f);
    }

    internal SoldierBaseController GetSoldier()
    {
        return soldier;
    }
}
