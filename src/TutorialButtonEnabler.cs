/*
 * Enables the Button only in tutorial states listed in usableInStates, and always once the
 * tutorial reaches Done.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class TutorialButtonEnabler : GameViewBehaviour, IEnterTutorialStateHandler {

	public List<TutorialManager.TutorialState> usableInStates;

	Button button;

	void Awake()
	{
		base.Awake();

		// The button is looked up once here and used by every later state change.
		button = GetComponent<Button>();
	}

	public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState)
	{
		button.enabled = (newState == TutorialManager.TutorialState.Done) || usableInStates.Contains(newState);
	}
}
