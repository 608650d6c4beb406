/*
 * Shows the graphic for the building's current level, or the build-mode graphic when the game is
 * in the build view and one exists. It runs again after each upgrade.
 */
using UnityEngine;

public class BuildingLevelGfx : BuildingFeature {

	public GameObject[] levelGraphics;
	public GameObject buildModeGraphics;

	void Start () {
        if(GameViewBehaviour.currentGameView == GameViewController.GameView.Build && buildModeGraphics != null)
        {
            foreach(GameObject levelgfx in levelGraphics)
            {
                levelgfx.SetActive(false);
            }
            buildModeGraphics.SetActive(true);
        }
        else
        {
            // With no level graphics there is nothing to show, and buildModeGraphics is left as it
            // is.
            if (levelGraphics.Length == 0) return;
            foreach (GameObject levelgfx in levelGraphics)
            {
                levelgfx.SetActive(false);
            }
            int levelToShow = GetBuilding().buildingLevel;
            // Levels past the end use the last graphic: level 5 with 3 graphics gives index 2.
            int trueLevel = Mathf.Min(levelToShow, levelGraphics.Length) - 1;
            levelGraphics[trueLevel].SetActive(true);
            if (buildModeGraphics != null)
            {
                buildModeGraphics.SetActive(false);
            }
        }
    }

    public override void OnUpgradeFinished()
    {
        base.OnUpgradeFinished();
        // Running Start again swaps in the graphic for the raised level.
        Start();
    }
}
