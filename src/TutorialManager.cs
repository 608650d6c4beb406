/*
 * Drives a linear tutorial through the TutorialState sequence, saving progress and showing
 * scripted dialog lines for each state. Init picks a resume state, either from the static state
 * when networking is enabled or from PlayerPrefs. It does not start that state; it arms it for the
 * next view past the startup screens, where OnDisplayNewUI fast-forwards into it. StartState saves
 * progress, may redirect to the Build view, sets attack flags, notifies IEnterTutorialStateHandler
 * listeners and queues that state's dialog lines. Objective completions broadcast
 * OnHideTutorialDialog, which plays the next queued line or, once the queue is empty, advances
 * through NextState, with completedQueue spacing those advances apart.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using System;

public class TutorialManager : GameViewBehaviour, IViewTransitionHandler, ICompleteTutorialObjectiveHandler, IDisplayTutorialDialogHandler
{
    /// <summary>
    /// Mid-task states that Init will not resume into; a saved state in this list is walked back to
    /// an earlier state outside it.
    /// </summary>
    private List<TutorialState> cantStartFromThese;

    [System.Serializable]
    public class TutorialPhase
    {
        [System.Serializable]
        public class DialogLine
        {
            public string textKey;
            public TutorialDialogController.TutorialCharacter character;
            public bool blockInteraction;
            public bool tapToAdvance;
            public bool keepBlockingAfterLine;
            public string highlightOnStart = string.Empty;
            public bool displayOnTopLeft;
            public bool displayOnBottomRight;
        }
        public TutorialState tutorialState;
        public List<DialogLine> lines;
    }

    public enum TutorialState
    {
		None,
		Welcome,
        GoldGeneratorIntroduction,
        GoToBuild,
        BuildFirstRoom,
        SelectWood,
        BuildFirstWalls,
        FirstValidate,
        ReturnToMain,
        EnemyAttacks,
        WatchAttack,
        RevengeAttack,

        SelectAmmo,
        FireAtCastle,
        SelectWhelp,
        DeployTroops,

        FinishAttack,
        AttackResult,
        GoToBuildAgain,
        BuildNest,
        VerifyAgain,
        GoToTrain,
        TrainWhelps,
        YoureDone,
        Done,
    }

    /// <summary>
    /// Fills cantStartFromThese. Every listed state has an unlisted state somewhere before it in
    /// the enum, so the backward walk in Init always ends, at BuildFirstRoom at the latest.
    /// </summary>
    public TutorialManager()
    {
        List<TutorialState> tempCantStarts = new List<TutorialState>();
        tempCantStarts.Add(TutorialState.BuildFirstWalls);
        tempCantStarts.Add(TutorialState.SelectWood);
        tempCantStarts.Add(TutorialState.FirstValidate);
        tempCantStarts.Add(TutorialState.ReturnToMain);
        tempCantStarts.Add(TutorialState.WatchAttack);
        tempCantStarts.Add(TutorialState.RevengeAttack);

        tempCantStarts.Add(TutorialState.FireAtCastle);
        tempCantStarts.Add(TutorialState.SelectWhelp);
        tempCantStarts.Add(TutorialState.DeployTroops);

        tempCantStarts.Add(TutorialState.FinishAttack);
        tempCantStarts.Add(TutorialState.AttackResult);

        tempCantStarts.Add(TutorialState.BuildNest);
        tempCantStarts.Add(TutorialState.VerifyAgain);
        tempCantStarts.Add(TutorialState.TrainWhelps);
        cantStartFromThese = tempCantStarts;
    }

    public List<TutorialPhase> phases;

    public static bool buildingInspectEnabled = true;

    /// <summary>
    /// Static so other components, such as ammo buttons and attack results, read the current step
    /// directly. With networking enabled, Init takes its resume point from whatever value this
    /// holds.
    /// </summary>
    public static TutorialState tutorialState;

    /// <summary>
    /// Dialog lines still to show for the current phase; StartLine shows and removes the front
    /// entry.
    /// </summary>
    List<TutorialPhase.DialogLine> lineQueue = new List<TutorialPhase.DialogLine>();

    bool debugSkipTutorial;

    /// <summary>
    /// Set when a state must begin later. The next OnDisplayNewUI for a view other than Start or
    /// ServerBlocks consumes it and fast-forwards to loadStateWhenEnteringNextView.
    /// </summary>
    bool loadWhenEnteringNextView;
    TutorialState loadStateWhenEnteringNextView;

    static TutorialManager singleton;

    /// <summary>
    /// Looked up in the scene on first request and cached afterwards.
    /// </summary>
    public static TutorialManager GetSingleton() {
        if (singleton == null) {
            singleton = FindObjectOfType<TutorialManager>();
        }
        return singleton;
    }

    /// <summary>
    /// Only arms the deferred load; the chosen state begins on the next qualifying view. A missing
    /// PlayerPrefs key defaults to Welcome.
    /// </summary>
    public void Init()
    {
        TutorialState myState;
        if(NetworkManager.NETWORKING_ENABLED)
            myState = tutorialState;
        else
            myState = (TutorialState)Enum.Parse(typeof(TutorialState), PlayerPrefs.GetString ("tutorial_state", TutorialState.Welcome.ToString()));
       
        // Skipping the tutorial, or running in the editor, jumps straight to Done.
        if (debugSkipTutorial || ConstructionSingleton.IS_EDITOR)
        {
            loadStateWhenEnteringNextView = TutorialState.Done;
            loadWhenEnteringNextView = true;
            return;
        }

		// None, as left by ResetTutorialProgress, restarts the tutorial at Welcome.
		if(myState == TutorialState.None)
        {
			loadWhenEnteringNextView = true;
			loadStateWhenEnteringNextView = TutorialState.Welcome;
            return;
        }

        // Steps back by enum value. For example, a saved DeployTroops goes to SelectWhelp, then
        // FireAtCastle, and stops at SelectAmmo.
        while (cantStartFromThese.Contains(myState))
        {
            myState -= 1;
        }
		loadStateWhenEnteringNextView = myState;
		loadWhenEnteringNextView = true;
    }

	public void OnHideViewUI (GameViewController.GameView view, GameViewController.GameView nextView, bool showTransitionUI)
	{
	}

	/// <summary>
	/// Whenever the Attack view appears during SelectAmmo, this also grants 3 stone ammo, the type
	/// that step's objective expects.
	/// </summary>
	public void OnDisplayNewUI (GameViewController.GameView view, GameViewController.GameView oldView, bool showTransitionUI)
	{
        if (view == GameViewController.GameView.Start || view == GameViewController.GameView.ServerBlocks)
            return;

        if (loadWhenEnteringNextView)
        {
            // Cleared before FastForward, because StartState may set it again when it redirects to
            // the Build view.
            loadWhenEnteringNextView = false;
            FastForward (loadStateWhenEnteringNextView);
        }

        if(tutorialState == TutorialState.SelectAmmo && view == GameViewController.GameView.Attack)
        {
            AttackInventory.GetSingleton().AddToInventory(AerialLauncher.AmmoType.AMMO_STONE, 3);
        }
    }

    /// <summary>
    /// Advances one enum value, clamped at Done so further calls stay there. It logs the
    /// transition, then starts the new state.
    /// </summary>
    void NextState() {

        tutorialState += 1;
        if (tutorialState > TutorialState.Done)
        {
            tutorialState = TutorialState.Done;
        }
	    LoggingHelper.Logger.Log("tutorial_next_state", new Dictionary<string,object> (){{"state", tutorialState.ToString()}});

        StartState();
    }

    void StartState()
    {
        // Only these three checkpoints are sent to the server; PlayerPrefs below records every
        // state.
        if (tutorialState == TutorialState.Done || tutorialState == TutorialState.SelectAmmo || tutorialState == TutorialState.GoToBuildAgain)
        {
            NetworkManager.GetSingleton().SaveTutorialProgress (tutorialState);
        }

        PlayerPrefs.SetString("tutorial_state", tutorialState.ToString());
        PlayerPrefs.Save ();

        //To get to the correct build view
        if ((tutorialState >= TutorialState.BuildFirstRoom && tutorialState < TutorialState.ReturnToMain) || tutorialState == TutorialState.BuildNest)
        {
            // BuildFirstRoom through FirstValidate, plus BuildNest, need the Build view. From any
            // other view the state is re-armed, the view is requested and StartState returns
            // early. Listeners and dialog then run only when OnDisplayNewUI re-enters the state
            // from Build.
            if (currentGameView != GameViewController.GameView.Build)
            {
                loadWhenEnteringNextView = true;
                loadStateWhenEnteringNextView = tutorialState;
                RequestGameView(GameViewController.GameView.Build, GameViewController.GameViewChangeSource.System);
                return;
            }
        }

        // Watch-attack cinematic: finish the FireDef building, mark the attack UI for a one-time
        // hide, start an attack on the player's own castle and flag it as cinematic.
        if (tutorialState == TutorialState.WatchAttack)
        {
            FireDef fireDef = UnityEngine.Object.FindObjectOfType<FireDef>();
            fireDef.GetBuilding().InstantComplete();

            UIAttack uiAttack = UnityEngine.Object.FindObjectOfType<UIAttack>();
            uiAttack.HideForCinematic();
            NetworkManager.GetSingleton().AttackOwnCastle();
            AttackManager.tutorialCinematic = true;
        }
        else if (tutorialState == TutorialState.RevengeAttack)
        {
            AttackManager.tutorialCinematic = true;
        }
        else if (tutorialState == TutorialState.SelectAmmo)
        {
            // First real attack: use the fixed pve_tutorial level instead of a random opponent,
            // then go to opponent search.
            AttackManager.tutorialCinematic = false;
            AttackManager.tutorialFirstAttack = true;
            UIFindOpponent.randomOpponent = false;
            UIFindOpponent.levelToAttack = "pve_tutorial";
            RequestGameView(GameViewController.GameView.FindOpponent, GameViewController.GameViewChangeSource.System);
        }
        else if (tutorialState == TutorialState.FireAtCastle)
        {
            AttackManager.tutorialCinematic = false;
            AttackManager.tutorialFirstAttack = true;
        }
        else if (tutorialState == TutorialState.SelectWhelp)
        {
            AttackManager.tutorialCinematic = false;
            AttackManager.tutorialFirstAttack = true;
            // Grants 3 whelps so the SelectWhelp step has a troop type to pick.
            AttackInventory.GetSingleton().AddToInventory(AerialLauncher.AmmoType.WHELP, 3);
        }
        else
        {
            // Every other state clears both attack flags, so they stay set only in the states
            // above.
            AttackManager.tutorialFirstAttack = false;
            AttackManager.tutorialCinematic = false;
        }

        // Building inspection stays off until GoToTrain and stays on for every later state.
        buildingInspectEnabled = tutorialState >= TutorialState.GoToTrain;

        // Listeners such as room placement react to the new state before its dialog starts.
        BroadcastToAllGameObjectsWithInterface<IEnterTutorialStateHandler>((x, y) => x.OnEnterTutorialState(this, tutorialState));

        //Show tutorial dialog
        TutorialPhase phase = GetTutorialPhase(tutorialState);
        // Lines are appended to whatever remains in lineQueue. A missing phase or an empty line
        // list shows no dialog, and the next objective completion advances the state directly.
        if (phase != null)
        {
            lineQueue.AddRange(phase.lines);
            if (lineQueue.Count > 0)
                StartLine();

        }

        // After 3 seconds the TroopHousing building piece is completed instantly.
        if (tutorialState == TutorialState.GoToTrain)
        {
            DelayThenDo(3, () => {
                TroopHousing troopHousing = UnityEngine.Object.FindObjectOfType<TroopHousing>();
                troopHousing.GetComponent<BuildingPiece>().InstantComplete();
            });
        }
    }

    void FastForward(TutorialState state)
    {
        tutorialState = state;
        StartState();
    }

    /// <summary>
    /// Shows the front line: broadcasts its highlight target if one is set, then the dialog with
    /// tapToAdvance inverted into requireTaskCompletionToContinue. The line is removed from the
    /// queue only after both broadcasts.
    /// </summary>
    void StartLine()
    {
        //Handle highlight object
        if (lineQueue[0].highlightOnStart != string.Empty)
        {
            BroadcastToAllGameObjectsWithInterface<ITutorialHighlightHandler>((x, y) => x.OnTutorialHighlightTarget(lineQueue[0].highlightOnStart));
        }

        BroadcastToAllGameObjectsWithInterface<IDisplayTutorialDialogHandler>((x,y) => x.OnDisplayTutorialDialog(lineQueue[0].character, lineQueue[0].textKey, lineQueue[0].blockInteraction, !lineQueue[0].tapToAdvance, lineQueue[0].keepBlockingAfterLine, lineQueue[0].displayOnTopLeft, lineQueue[0].displayOnBottomRight));
        lineQueue.RemoveAt(0);
    }

    /// <summary>
    /// Linear search where the first phase with a matching state wins; returns null with a warning
    /// when none matches.
    /// </summary>
    TutorialPhase GetTutorialPhase(TutorialState state)
    {
        foreach (TutorialPhase phase in phases)
        {
            if (phase.tutorialState == state)
                return phase;
        }

        Debug.LogWarning("no tutorial phase found for " + state.ToString());

        return null;
    }

    #region IDisplayTutorialDialogHandler Members

    /// <summary>
    /// Required by IDisplayTutorialDialogHandler; nothing happens here when a dialog is shown.
    /// </summary>
    public void OnDisplayTutorialDialog(TutorialDialogController.TutorialCharacter character, string dialogKey, bool blockInteraction, bool requireTaskCompletionToContinue, bool keepBlocking, bool displayOnTopLeft, bool displayOnBottomRight)
    {

    }
    #endregion

    /// <summary>
    /// Each accepted call advances one step: the next queued line after 0.25 s, or the next state
    /// after 0.5 s when the queue is empty. completedQueue stays above zero for 1 s after an
    /// accepted call, and a call arriving in that window is retried every 0.5 s. For example,
    /// completions at 0 s and 0.1 s are accepted at 0 s and about 1.1 s.
    /// </summary>
    public void OnHideTutorialDialog()
    {
        if(completedQueue > 0)
        {
            StartCoroutine(WaitAndCallOnHideTutorialDialog());
            return;
        }
        completedQueue++;
        if (lineQueue.Count > 0)
        {
            DelayThenDo(0.25f, () => StartLine());
        }
        else
        {
            DelayThenDo(0.5f, () => NextState());
        }
        DelayThenDo(1f, () => completedQueue--);
    }

    IEnumerator WaitAndCallOnHideTutorialDialog()
    {
        Debug.Log("WaitAndCallOnHideTutorialDialog");
        yield return new WaitForSeconds(0.5f);
        OnHideTutorialDialog();
    }
    /// <summary>
    /// Number of accepted OnHideTutorialDialog calls whose 1-second hold has not yet expired.
    /// </summary>
    int completedQueue;

    /// <summary>
    /// Clears saved progress. Init then maps None to Welcome, and the deleted PlayerPrefs key also
    /// defaults to Welcome.
    /// </summary>
    public static void ResetTutorialProgress()
    {
        PlayerPrefs.DeleteKey("tutorial_state");
        PlayerPrefs.Save();
        tutorialState = TutorialState.None;
    }

    #region ICompleteTutorialObjectiveHandler Members

    /// <summary>
    /// Turns any objective completion into a hide-dialog broadcast, which OnHideTutorialDialog
    /// handles to advance the tutorial.
    /// </summary>
    public void OnTutorialObjectiveCompleted()
    {
        Debug.Log("Tutorial objective complete! " + tutorialState);
        BroadcastToAllGameObjectsWithInterface<IDisplayTutorialDialogHandler>((x, y) => x.OnHideTutorialDialog());
    }

    #endregion
}
