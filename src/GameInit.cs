/*
 * Starts up the app. It keeps the screen awake, caps the frame rate at 30 and initialises
 * Facebook. It begins an expansion OBB download when the main OBB is missing, then loads the UI
 * scene and queues the Start view. If a download was started and the app regains focus once the
 * main OBB exists, the game restarts.
 */
using UnityEngine;
using Facebook;

public class GameInit : GameViewBehaviour {

    protected override void Awake()
    {
        //Prevent screen dimming
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 30;
        FB.Init(null, null, null);

        string expansionPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expansionPath == null)
        {
            Debug.LogError("External storage is not available!");
        }
        else
        {
            string mainPath = GooglePlayDownloader.GetMainOBBPath(expansionPath);
            // A null main path means the main OBB is not present yet, so the download is started
            // and loadingObb marks it for OnApplicationFocus.
            if(mainPath == null)
            {
                loadingObb = true;
                GooglePlayDownloader.FetchOBB();
            }
        }

        Application.LoadLevel("UI");
        GameViewController.uiCreated = true;
        // GameViewController's Start reads this value and requests the view then, once a
        // controller exists to accept it.
        GameViewController.loadThisWhenYouCan = GameViewController.GameView.Start;

        //Init Network Manager before first use
        NetworkManager.GetSingleton ();

        LoggingHelper.InitLogger();
    }

    bool loadingObb; //Assume there is never a scenario that loading obb completes outside of focus state change.
    void OnApplicationFocus(bool focusStatus)
    {
        string expansionPath = GooglePlayDownloader.GetExpansionFilePath();
        if (loadingObb && focusStatus && expansionPath != null && GooglePlayDownloader.GetMainOBBPath(expansionPath) != null)
	        Continue();
    }

    void Continue()
    {
        //Restart game
        SyncError.RestartGame();
    }

}
