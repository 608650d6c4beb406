/*
 * One attack-bar button bound to an ammo type. It shows the type's localized name and live
 * inventory count, is enabled only while that type can be spawned, and follows selection through
 * ISelectAmmoHandler broadcasts. A click selects its type for every listener and, in the
 * tutorial's SelectAmmo or SelectWhelp steps, reports the objective done when it is the expected
 * type.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIAmmoButton : GameViewBehaviour, ISelectAmmoHandler {

    public AerialLauncher.AmmoType ammoType;

    public Text label;
    public Text count;
    public Image sprite;
    public Image selected;

    /// <summary>
    /// The label key is built from the lowercased enum name, as unit.&lt;type&gt;.name. Rebinding
    /// also clears the selection look.
    /// </summary>
    public void SetAmmoType(AerialLauncher.AmmoType ammoType)
    {
        this.ammoType = ammoType;
        label.text = GetLocalizedText("unit."+ammoType.ToString().ToLower() + ".name");

        OnClearAmmoSelection();
        animator.SetTrigger("Normal");
    }

    /// <summary>
    /// Count and interactable state refresh every frame, but only while the Attack view is current.
    /// </summary>
    void Update()
    {
        if(currentGameView != GameViewController.GameView.Attack)
            return;

        AttackInventory inventory = AttackInventory.GetSingleton();
        if(inventory != null)
        {
            count.text = "" + inventory.GetCurrentCount(ammoType);
        }
        GetComponent<Button>().interactable = AttackInventory.GetSingleton() != null && AttackInventory.GetSingleton().CanSpawn(ammoType);
    }

    #region ISelectAmmoHandler Members

    /// <summary>
    /// Every button receives this broadcast, so only the button whose type matches turns its
    /// selected flag on.
    /// </summary>
    public void OnAmmoSelected(AerialLauncher.AmmoType ammoType)
    {
        if(animator == null)
        {
            return;
        }
        if (ammoType == this.ammoType)
        {
            animator.SetBool("selected", true);
        }
        else
        {
            animator.SetBool("selected", false);
        }
    }

    public void OnClearAmmoSelection()
    {
        if(animator == null)
        {
            return;
        }
        animator.SetBool("selected", false);
    }
    #endregion

    public void OnClick()
    {
        BroadcastToAllGameObjectsWithInterface<ISelectAmmoHandler>((x, y) => x.OnAmmoSelected(ammoType));
        // Only stone during SelectAmmo and whelp during SelectWhelp count toward the objective;
        // any other click just selects.
        if (TutorialManager.tutorialState == TutorialManager.TutorialState.SelectAmmo && ammoType == AerialLauncher.AmmoType.AMMO_STONE)
        {
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => x.OnTutorialObjectiveCompleted());
        }
        else if (TutorialManager.tutorialState == TutorialManager.TutorialState.SelectWhelp && ammoType == AerialLauncher.AmmoType.WHELP)
        {
            BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => x.OnTutorialObjectiveCompleted());
        }
    }
}
