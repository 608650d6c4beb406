/*
 * Each instance adds itself to a static list in Awake, and GetTarget looks up an instance by its
 * id string. Destroyed entries are pruned at lookup time, which keeps lookups working after
 * objects are removed, since the list is static and outlives them.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialHighlightTarget : GameViewBehaviour 
{
	
	//----------------------------------------------------------------------------------------------
	// STATIC VARIABLES
	//----------------------------------------------------------------------------------------------
	private static List<TutorialHighlightTarget> allTargets;

	//----------------------------------------------------------------------------------------------
	// DATA MEMBERS
	//----------------------------------------------------------------------------------------------
	public string id;

	//----------------------------------------------------------------------------------------------
	// MONOBEHAVIOUR METHODS
	//----------------------------------------------------------------------------------------------
	void Awake ()
	{
		base.Awake ();

		// The list is created on the first Awake and then shared by every instance.
		if(allTargets == null)
		{
			allTargets = new List<TutorialHighlightTarget>();
		}

		allTargets.Add(this);
	}

	//----------------------------------------------------------------------------------------------
	// STATIC METHODS
	//----------------------------------------------------------------------------------------------
	public static TutorialHighlightTarget GetTarget(string id)
	{
		// Creates the list if no target has woken yet, so a lookup then just reports no match.
		allTargets = allTargets ?? new List<TutorialHighlightTarget>();
		// Unity compares destroyed objects equal to null, so this drops entries whose objects no
		// longer exist.
		allTargets.RemoveAll(x => x == null);
		for(int i = 0; i < allTargets.Count; i++)
		{
			// With duplicate ids the first registered match is returned; with none, an error is
			// logged and null is returned.
			if(allTargets[i].id == id)
			{
				return allTargets[i];
			}
		}

		Debug.LogError("no highlight target found: " + id);
		return null;
	}
}
