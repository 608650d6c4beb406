/*
 * Attack-screen HUD. When an attack starts, it assigns available ammo types to buttons and keeps
 * the AttackManager, which drives a countdown each frame. Stars achieved set cumulative medal
 * flags, and the end of the attack switches to the results view. HideForCinematic and
 * OnGameViewShown together hide the HUD once for the tutorial cinematic.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAttack : GameViewBehaviour, IAttackHandler, INoAmmoSelectedHandler, ITutorialRefreshAttackInventoryHandler, IUIGameViewHandler
{
    public System.Collections.Generic.List<UIAmmoButton> ammoButtons;
    public System.Collections.Generic.List<UIAmmoButton> troopButtons;

    /// <summary>
    /// Non-null only between OnAttackStarted and OnAttackEnded; Update runs the countdown only
    /// while it is set.
    /// </summary>
    AttackManager attackManager;

    public Text timeRemaining;
	bool cinematic;

    #region IAttackHandler Members

    public void OnAttackEnded(AttackManager attackManager, bool victory)
    {
        // Clearing the manager stops the countdown in Update; the timer text and medal flags are
        // then reset for the next attack.
        RequestGameView(GameViewController.GameView.AttackResults, GameViewController.GameViewChangeSource.UI);
        this.attackManager = null;

        timeRemaining.text = string.Empty;

        animator.SetBool("bronze", false);
        animator.SetBool("silver", false);
        animator.SetBool("gold", false);
    }

    /// <summary>
    /// Seconds left are battleLastsSeconds minus the rounded seconds since startTime, shown as
    /// m:ss. For example, 125 gives 2:05.
    /// </summary>
    void Update()
    {
        if(attackManager == null)
            return;
        int timeLeft = attackManager.battleLastsSeconds - Mathf.RoundToInt((float)(Helper.GetDebuggedTimestamp() - attackManager.startTime));

        if (timeRemaining != null)
            timeRemaining.text = string.Empty + (timeLeft/60) + ":" + (timeLeft%60 < 10 ? "0" : "") + (timeLeft%60);
    }

    /// <summary>
    /// Splits available types by whether their config uses the launcher. Launcher types fill
    /// ammoButtons by position and the rest fill troopButtons; slots beyond the list are hidden.
    /// For example, two launcher types with three ammo buttons show buttons 0 and 1 and hide button
    /// 2.
    /// </summary>
    public void OnAttackStarted(AttackManager attackManager)
    {
        System.Collections.Generic.List<AerialLauncher.AmmoType> availableAmmoTypes = AttackInventory.GetSingleton().GetAllAvailableAmmoTypes();
        foreach(AerialLauncher.AmmoType availableAmmoType in availableAmmoTypes){
            Debug.Log(availableAmmoType.ToString());   
        }

        System.Collections.Generic.List<AerialLauncher.AmmoType> availableAmmoTypesUsingLauncher = new System.Collections.Generic.List<AerialLauncher.AmmoType>();
        System.Collections.Generic.List<AerialLauncher.AmmoType> availableAmmoTypesNotUsingLauncher = new System.Collections.Generic.List<AerialLauncher.AmmoType>();
        for (int i = 0; i < availableAmmoTypes.Count; i++) {
            if( AttackInventory.GetSingleton().GetAmmoConfig( availableAmmoTypes[i] ).useLauncher )
            {
                availableAmmoTypesUsingLauncher.Add(availableAmmoTypes[i]);
            }
            else
            {
                availableAmmoTypesNotUsingLauncher.Add(availableAmmoTypes[i]);
            }
        }
        for (int i = 0; i < ammoButtons.Count; i++)
        {
            if (availableAmmoTypesUsingLauncher.Count > i)
            {
                ammoButtons[i].gameObject.SetActive(true);
                ammoButtons[i].SetAmmoType(availableAmmoTypesUsingLauncher[i]);
            }
            else
            {
                ammoButtons[i].gameObject.SetActive(false);
            }
        }
        for (int i = 0; i < troopButtons.Count; i++)
        {
            // A null troop slot is skipped, so the non-launcher type at that index gets no button.
            if(troopButtons[i] == null)
            {
                continue;
            }
            if (availableAmmoTypesNotUsingLauncher.Count > i)
            {
                troopButtons[i].gameObject.SetActive(true);
                troopButtons[i].SetAmmoType(availableAmmoTypesNotUsingLauncher[i]);
            }
            else
            {
                troopButtons[i].gameObject.SetActive(false);
            }
        }
        
        this.attackManager = attackManager;

        animator.SetBool("bronze", false);
        animator.SetBool("silver", false);
        animator.SetBool("gold", false);
        // During the tutorial's first attack, the timer and retreat controls are hidden.
        animator.SetBool("hide_time_and_retreat", AttackManager.tutorialFirstAttack);
    }

    /// <summary>
    /// Reruns OnAttackStarted with the stored manager, so the buttons reflect inventory changed
    /// mid-attack.
    /// </summary>
    public void OnTutorialRefreshAttackInventory()
    {
        OnAttackStarted(attackManager);
    }
    #endregion

    public void Retreat()
    {
        attackManager.Retreat();
    }

    /// <summary>
    /// Medals are cumulative: two stars turns bronze and silver on and leaves gold off.
    /// </summary>
    public void OnStarAchieved(int stars)
    {
        Debug.Log("Stars achieved: " + stars);

        animator.SetBool("bronze", stars >= 1);
        animator.SetBool("silver", stars >= 2);
        animator.SetBool("gold", stars >= 3);
    }

    #region INoAmmoSelectedHandler Members

    public void OnNoAmmoSelected()
    {
        animator.SetTrigger("no_ammo");
    }

    #endregion

	/// <summary>
	/// Only sets a flag; the hiding happens on the next OnGameViewShown.
	/// </summary>
	public void HideForCinematic()
	{
		cinematic = true;
	}

	#region IUIGameViewHandler implementation

	/// <summary>
	/// A flagged show forces the HUD's showing bool off once. The flag is cleared on every show, so
	/// later shows are unaffected.
	/// </summary>
	public void OnGameViewShown ()
	{
		if (cinematic) {
			animator.SetBool ("showing", false);
		}
		cinematic = false;
	}

	public void OnGameViewHidden ()
	{
	}
	#endregion
}
