using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = TutorialManager.TutorialState;

public class TutorialTests : GameWorld
{
    // States whose lines wait for a task; the others advance on a tap (Continue).
    static readonly State[] taskStates = { State.GoldGeneratorIntroduction, State.BuildFirstRoom, State.SelectWood, State.BuildFirstWalls,
        State.FirstValidate, State.ReturnToMain, State.SelectAmmo, State.FireAtCastle, State.SelectWhelp, State.DeployTroops, State.FinishAttack,
        State.AttackResult, State.BuildNest, State.VerifyAgain, State.GoToTrain, State.TrainWhelps };

    TutorialDialogController dialog;

    static string Key(State state, int line)
    {
        return "tutorial." + Regex.Replace(state.ToString(), "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant() + "." + line;
    }

    // The UI scene's tutorial objects, as the scene holds them: the phases with their lines, and the dialog.
    void AddTutorialUI()
    {
        Assert.True(RunUntil(() => Application.loadedLevelName == "UI"));
        string dictionary = Resources.Load<TextAsset>("i18n/dictionary.en").text;
        var phases = new List<TutorialManager.TutorialPhase>();
        foreach (State state in Enum.GetValues(typeof(State)))
        {
            var phase = new TutorialManager.TutorialPhase { tutorialState = state, lines = new List<TutorialManager.TutorialPhase.DialogLine>() };
            for (int n = 1; dictionary.Contains("<KEY>" + Key(state, n) + "</KEY>"); n++)
                phase.lines.Add(new TutorialManager.TutorialPhase.DialogLine { textKey = Key(state, n), tapToAdvance = !taskStates.Contains(state), blockInteraction = true });
            phases.Add(phase);
        }
        UnityEngine.Object.FindObjectOfType<TutorialManager>().phases = phases;

        var go = new GameObject("Tutorial dialog", typeof(RectTransform), typeof(Animator), typeof(TutorialDialogController));
        go.transform.SetParent(GameObject.Find("UI").transform, false);
        dialog = go.GetComponent<TutorialDialogController>();
        dialog.dialogLabel = Scenes.Child(go, "Label", typeof(Text)).GetComponent<Text>();
        dialog.interactionBlocker = Scenes.Child(go, "Blocker", typeof(Image)).GetComponent<Image>();
        dialog.tapToContinue = Scenes.Child(go, "Tap to continue");
        dialog.characters = new List<GameObject> { Scenes.Child(go, "Advisor"), Scenes.Child(go, "EnemyLeader"), Scenes.Child(go, "Builder") };
    }

    void StartWithTutorial(string name = null)
    {
        Application.LoadLevel(Scenes.First);
        AddTutorialUI();
        if (name != null)
        {
            Assert.True(RunUntil(() => View == GameViewController.GameView.Register));
            Scenes.register.OnUserNameChanged(name);
            Scenes.register.OnRegisterClicked();
        }
        Assert.True(RunUntil(CastleShown));
    }

    bool Shows(State state, int line)
    {
        return dialog.dialogLabel.text == GameViewBehaviour.GetLocalizedText(Key(state, line));
    }

    [Fact]
    public void NewPlayerFollowsTheTutorialFromWelcomeToTheBuildView()
    {
        StartWithTutorial("Ann");
        Assert.True(RunUntil(() => Shows(State.Welcome, 1), 2));
        Assert.Equal(State.Welcome, TutorialManager.tutorialState);
        Assert.StartsWith("Welcome, Ann!", dialog.dialogLabel.text);
        Assert.True(dialog.characters[0].activeSelf && dialog.tapToContinue.activeSelf && dialog.interactionBlocker.gameObject.activeSelf);
        dialog.Continue();
        dialog.Continue();  // a second tap on the same line is not counted
        Assert.True(dialog.GetComponent<Animator>().GetBool("hide"));
        Assert.True(RunUntil(() => Shows(State.Welcome, 2), 2));
        Host.RunFor(1);
        Assert.True(Shows(State.Welcome, 2));
        dialog.Continue();
        Assert.True(RunUntil(() => Shows(State.GoldGeneratorIntroduction, 1), 2));
        Assert.Equal(State.GoldGeneratorIntroduction, TutorialManager.tutorialState);

        Assert.False(dialog.tapToContinue.activeSelf);
        dialog.Continue();  // a line that waits for its task does not advance on a tap
        Host.RunFor(1);
        Assert.Equal(State.GoldGeneratorIntroduction, TutorialManager.tutorialState);
        Helper.debugJumpedTime += 3600;
        ResourceGenerator gold = UnityEngine.Object.FindObjectsOfType<ResourceGenerator>().First(g => g.resourceType == ResourceManager.ResourceType.GOLD);
        Assert.True(gold.OnClick());
        Assert.True(RunUntil(() => Shows(State.GoToBuild, 1), 2));
        dialog.Continue();
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build, 5));
        Assert.Equal(State.BuildFirstRoom, TutorialManager.tutorialState);
    }

    [Fact]
    public void SavedProgressComesBackAtTheNextLogin()
    {
        StartWithTutorial("Bea");
        TutorialManager.tutorialState = State.AttackResult;    // as after an attack in the tutorial
        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>(x => x.OnTutorialObjectiveCompleted());
        Assert.True(RunUntil(() => Shows(State.GoToBuildAgain, 1), 2));
        Host.RunFor(0.5f);

        Restart();
        StartWithTutorial();
        Assert.True(RunUntil(() => Shows(State.GoToBuildAgain, 1), 2));
        Assert.Equal(State.GoToBuildAgain, TutorialManager.tutorialState);
        Assert.Equal(GameViewController.GameView.Main, View);
    }

    [Fact]
    public void SavedStateThatCannotBeResumedStepsBackToTheBuildView()
    {
        StartWithTutorial("Cid");
        TutorialManager.tutorialState = State.ReturnToMain;     // the castle is saved with the state it is in
        SaveGameStateManager.GetSingleton().OnCastleChanged(true);
        Host.RunFor(0.5f);

        Restart();
        StartWithTutorial();
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build, 5));
        Assert.Equal(State.BuildFirstRoom, TutorialManager.tutorialState);
    }
}
