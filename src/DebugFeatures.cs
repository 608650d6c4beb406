/*
 * Debug panel whose button methods reset the castle or tutorial, grant resources, add to a saved
 * clock offset and step the level number that SaveGameStateManager imports. Awake destroys the
 * panel's GameObject unless the static showDebug flag is true.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugFeatures : MonoBehaviour
{
    /// <summary>
    /// Static, so whether the buttons are shown carries over to every instance of the panel.
    /// </summary>
    static bool DebugFeaturesEnabled;
    static bool showDebug = false;
    public GameObject buttonsRoot;
    public Text currentLevelLabel;

    void Awake()
    {
        if(!showDebug)
        {
            Destroy (gameObject);
            return;
        }

        // Reloads the saved time offset, so a clock moved forward by WarpTime stays moved after a
        // restart.
        Helper.debugJumpedTime = PlayerPrefs.GetFloat("jumpedTime");
        SetButtons();
    }

    void Update()
    {
        if(currentLevelLabel != null)
        {
            currentLevelLabel.text = "current level: " + SaveGameStateManager.importLvlNumber;
        }
    }


    public void ToggleDebugFeatures()
    {
        DebugFeaturesEnabled = !DebugFeaturesEnabled;

        SetButtons();
    }

    void SetButtons()
    {
        buttonsRoot.SetActive (DebugFeaturesEnabled);
    }

    public void ResetCastle()
    {
        ConstructionSingleton.GetSingleton().Reset();
    }

    public void ResetTutorialAndCastle()
    {
        TutorialManager.ResetTutorialProgress ();

        ResetCastle ();
    }

    public void TestYourCastle()
    {
        GUIViewController.GetSingleton ().ToAttack ();
        // Copies the player's own saved construction in as opponent data, so the attack view
        // fights the player's own castle.
        PlayerPrefs.SetString ("opponent_data", PlayerPrefs.GetString ("construction_data"));
    }

    public void AddGold()
    {
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.GOLD, int.MaxValue / 2, false);
    }
    public void AddMana()
    {
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.MANA, int.MaxValue / 2, false);
    }

    public void AddCrystal()
    {
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.CRYSTAL, 100, false);
    }

    public void WarpTime()
    {
        // Moves the offset forward by 3600 seconds, one hour; Helper.GetDebuggedTimestamp adds
        // this offset to real time.
        Helper.debugJumpedTime += 60 * 60;
        PlayerPrefs.SetFloat("jumpedTime", (float)Helper.debugJumpedTime);
    }

    public void NextLevel()
    {
        // Levels wrap in both directions: with 10 levels, next from 10 gives 1 and previous from 1
        // gives 10.
        if(SaveGameStateManager.importLvlNumber >= SaveGameStateManager.totalLevels)
        {
            SaveGameStateManager.importLvlNumber = 1;
        }
        else
        {
            SaveGameStateManager.importLvlNumber++;
        }
    }

    public void PrevLevel()
    {
        if(SaveGameStateManager.importLvlNumber <= 1)
        {
            SaveGameStateManager.importLvlNumber = SaveGameStateManager.totalLevels;
        }
        else
        {
            SaveGameStateManager.importLvlNumber--;
        }
    }

    public void Import()
    {
        SaveGameStateManager.GetSingleton().Import();
    }

    public void Export()
    {
        SaveGameStateManager.GetSingleton().Export();
    }
}
