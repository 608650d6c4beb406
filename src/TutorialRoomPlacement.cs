/*
 * Guides placement of the first room or, when nest is set, the nest. On its tutorial state it pans
 * the camera to itself and starts counting objective completions: the second shows its sprite and
 * the third hides it again. For the non-nest instance, a chain of arrows marks the walls to draw,
 * and each drawn wall moves the visible arrow along.
 */
using UnityEngine;

public class TutorialRoomPlacement : GameViewBehaviour, ICompleteTutorialObjectiveHandler, IEnterTutorialStateHandler, ITutorialWallDrawnHandler {

    /// <summary>
    /// Null while not counting; OnEnterTutorialState sets it to 0.
    /// </summary>
    int? objectiveCounter = null;
    SpriteRenderer sr;
    public System.Collections.Generic.List<GameObject> arrows;

    int wallIndex = 0;

    public bool nest = false;

	/// <summary>
	/// The sprite and every arrow start hidden.
	/// </summary>
	void Awake () {
        base.Awake();
        sr = GetComponent<SpriteRenderer>();
        sr.enabled = false;
        foreach (GameObject arrow in arrows)
        {
            arrow.SetActive(false);
        }
	}
    public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState)
    {
        if (nest)
        {
            if (newState == TutorialManager.TutorialState.BuildNest)
            {
                objectiveCounter = 0;
                BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => x.OnMoveCameraToTarget(transform.position));
            }
        }
        else
        {
            if (newState == TutorialManager.TutorialState.BuildFirstRoom)
            {
                objectiveCounter = 0;
                BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => x.OnMoveCameraToTarget(transform.position));
            }
            if (newState == TutorialManager.TutorialState.BuildFirstWalls)
            {

                // Only the first arrow is shown here; OnTutorialWallDrawn steps through the rest.
                arrows[0].SetActive(true);
                BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => x.OnMoveCameraToTarget(transform.position));
            }
        }
    }

    /// <summary>
    /// Counting from 0: the first completion gives 1. The second gives 2, showing the sprite and
    /// panning here. The third gives 3, hiding the sprite and stopping the count until the state is
    /// entered again.
    /// </summary>
    public void OnTutorialObjectiveCompleted()
    {
        if(objectiveCounter.HasValue)
        {
            objectiveCounter ++;
            if(objectiveCounter == 2)
            {
                sr.enabled = true;
                BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => x.OnMoveCameraToTarget(transform.position));
            }
            if(objectiveCounter == 3)
            {
                sr.enabled = false;
                objectiveCounter = null;
            }
        }
    }

    #region ITutorialWallDrawnHandler Members

    /// <summary>
    /// Each drawn wall shows the next arrow, if there is one, and hides the previous. With three
    /// arrows, the third wall hides arrows[2] and shows nothing new.
    /// </summary>
    public void OnTutorialWallDrawn()
    {
        if (nest)
        {
            return;
        }
        wallIndex++;
        if (arrows.Count > wallIndex)
        {
            arrows[wallIndex].SetActive(true);
        }
        arrows[wallIndex - 1].SetActive(false);
    }

    #endregion
}
