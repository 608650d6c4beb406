/*
 * Shows tutorial dialog lines: it activates the matching character, sets animator flags for
 * position and size, and after a short delay sets the localized text and triggers the talk
 * animation. Continue is refused while a task is required or after it was already used for the
 * current line; when accepted, it broadcasts a hide request to every dialog handler. Objective
 * completion lifts the task lock, and the interaction blocker stays up when keepBlocking is set,
 * until the Done state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class TutorialDialogController : GameViewBehaviour, IDisplayTutorialDialogHandler, ICompleteTutorialObjectiveHandler, IEnterTutorialStateHandler {

	//----------------------------------------------------------------------------------------------
	// PUBLIC TYPES
	//----------------------------------------------------------------------------------------------
	public enum TutorialCharacter {Advisor, EnemyLeader, Builder}

	//----------------------------------------------------------------------------------------------
	// PUBLIC DATA MEMBERS
	//----------------------------------------------------------------------------------------------
	public Text dialogLabel = null;
	/// <summary>
	/// Entries are matched to the requested character by object name, ignoring case.
	/// </summary>
	public List<GameObject> characters;
	public Image interactionBlocker;

	//----------------------------------------------------------------------------------------------
	// PRIVATE DATA MEMBERS
	//----------------------------------------------------------------------------------------------
	bool taskRequiredToContinue = false;
	/// <summary>
	/// When set, the interaction blocker stays active after Continue or objective completion.
	/// </summary>
	bool keepBlocking;
	public GameObject tapToContinue;
	/// <summary>
	/// Guards against a line being continued more than once; it is reset for each new line and each
	/// state change.
	/// </summary>
	bool continued;
	Animator currentCharacter;
	bool characterTop;

	//----------------------------------------------------------------------------------------------
	// MONOBEHAVIOUR METHODS
	//----------------------------------------------------------------------------------------------
	void Update()
	{
		// The chosen character's "top" flag is pushed every frame from characterTop.
		if(currentCharacter != null)
		{
			currentCharacter.SetBool("top", characterTop);
		}
	}

	//----------------------------------------------------------------------------------------------
	// PUBLIC METHODS
	//----------------------------------------------------------------------------------------------
	public void Continue()
	{
		if(taskRequiredToContinue) return; // if you cant continue, dont do it

		if(continued) return; // was already clicked once, dont spam it...
		continued = true;

		if(!keepBlocking)
		{
			interactionBlocker.gameObject.SetActive(false);
		}
		taskRequiredToContinue = false;

		// The broadcast reaches every dialog handler, this one included, whose
		// OnHideTutorialDialog fires the "hide" trigger.
		GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IDisplayTutorialDialogHandler>((x, y) => x.OnHideTutorialDialog());
	}

	public void OnDisplayTutorialDialog(TutorialCharacter character, string dialogKey, bool blockInteraction, bool requireTaskCompletionToContinue, bool keepBlockingAfterLine, bool displayOnTopLeft, bool displayOnBottomRight)
	{
		foreach(GameObject go in characters)
		{
			bool isCharacter = go.name.ToLower() == character.ToString().ToLower();
			go.SetActive(isCharacter);
			// A matching object without an Animator leaves currentCharacter at its previous value.
			if(isCharacter && go.GetComponent<Animator>() != null)
			{
				currentCharacter = go.GetComponent<Animator>();
			}
		}

		// we need to delay the changing of the label due to the delay of the animation
		DelayThenDo(0.33f, () => {
			dialogLabel.text = GetLocalizedText(dialogKey);
		});
		
		// Position and size flags are set at once, while the text and the talk trigger wait 0.33
		// seconds.
		animator.SetBool("top", displayOnTopLeft);
		animator.SetBool("right", displayOnBottomRight);
		animator.SetBool("small", requireTaskCompletionToContinue);

		DelayThenDo(0.33f, () => {
			animator.SetTrigger("talk");
		});

		interactionBlocker.gameObject.SetActive(blockInteraction);
		taskRequiredToContinue = requireTaskCompletionToContinue;
		keepBlocking = keepBlockingAfterLine;

		// The tap prompt shows only when the line can be continued by tapping.
		tapToContinue.SetActive(!requireTaskCompletionToContinue);
		characterTop = displayOnTopLeft;
		continued = false;
	}

	public void OnHideTutorialDialog()
	{
		animator.SetTrigger("hide");
	}

	public void OnTutorialObjectiveCompleted()
	{
		// Completing an objective releases the blocker unless keepBlocking is set, and clears the
		// task lock so Continue will work again.
		if(!keepBlocking)
		{
			interactionBlocker.gameObject.SetActive(false);
		}
		taskRequiredToContinue = false;
	}

	public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState)
	{
		continued = false;

		// Reaching Done hides the blocker even when keepBlocking is set.
		if(newState == TutorialManager.TutorialState.Done)
		{
			interactionBlocker.gameObject.SetActive(false);
		}
	}
}
