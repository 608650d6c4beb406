/*
 * Keeps a highlighter object following one anchor transform. It is shown while an anchor is set
 * and hidden when the anchor is cleared or destroyed. Each frame it is placed either through
 * world-space anchoring or by copying the anchor's x and y.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialHighlighter : GameViewBehaviour, ITutorialHighlightHandler, ICompleteTutorialObjectiveHandler {

	public GameObject highlighter;
	Transform currentAnchor;
	bool world = false;

	void Update()
	{
		if(highlighter.activeSelf && currentAnchor == null)
		{
			highlighter.SetActive(false);
		}

		if(!highlighter.activeSelf && currentAnchor != null)
		{
			highlighter.SetActive(true);
		}

		if(currentAnchor != null)
		{
			if(world)
			{
				AnchorUIElementToWorldSpace(highlighter.transform, currentAnchor);
			}
			else
			{
				// Only x and y are copied; the highlighter keeps its own z.
				highlighter.transform.position = new Vector3(currentAnchor.transform.position.x, currentAnchor.transform.position.y, highlighter.transform.position.z);
			}
		}
	}

	public void OnTutorialHighlight(Transform t, bool world)
	{
		currentAnchor = t;
		this.world = world;
	}

	public void OnClearTutorialHighlight(Transform t)
	{
		// The transform argument is not compared, so any clear request removes the current anchor.
		currentAnchor = null;
	}

	public void OnTutorialHighlightTarget(string highlightID)
	{
		TutorialHighlightTarget target = TutorialHighlightTarget.GetTarget(highlightID);
		// A missing target leaves the anchor null, so the next Update hides the highlighter.
		currentAnchor = target != null ? target.transform : null;
		world = false;

	}

	public void OnTutorialObjectiveCompleted()
	{
		currentAnchor = null;
	}
}
