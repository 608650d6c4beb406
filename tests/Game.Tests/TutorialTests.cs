// Job 15: the tutorial steps through its states as objectives complete, saves its progress and resumes from it.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = TutorialManager.TutorialState;

public class TutorialTests : GameWorld
{
    TutorialDialogController dialog;

    static string Key(State state, int line)
    {
        return "tutorial." + Regex.Replace(state.ToString(), "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant() + "." + line;
    }

    void StartWithTutorial(string name = null)
    {
        if (name != null)
            StartAndRegister(name);
        else
        {
            Application.LoadLevel(Scenes.First);
            Assert.True(RunUntil(CastleShown));
        }
        dialog = Find<TutorialDialogController>();
    }

    void Continue() { Click(dialog.GetComponent<Button>()); }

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
        Assert.Equal(10000, ConstructionSingleton.GetSingleton().transform.position.y);   // out of sight while the welcome is read
        Continue();
        Assert.Equal(new Vector3(0, 0.5f, 0), ConstructionSingleton.GetSingleton().transform.position);
        Continue();  // a second tap on the same line is not counted
        Assert.True(dialog.GetComponent<Animator>().GetBool("hide"));
        Assert.True(RunUntil(() => Shows(State.Welcome, 2), 2));
        Host.RunFor(1);
        Assert.True(Shows(State.Welcome, 2));
        Continue();
        Assert.True(RunUntil(() => Shows(State.GoldGeneratorIntroduction, 1), 2));
        Assert.Equal(State.GoldGeneratorIntroduction, TutorialManager.tutorialState);

        Assert.False(dialog.tapToContinue.activeSelf);
        Continue();  // a line that waits for its task does not advance on a tap
        Host.RunFor(1);
        Assert.Equal(State.GoldGeneratorIntroduction, TutorialManager.tutorialState);
        Helper.debugJumpedTime += 3600;
        Tap(UnityEngine.Object.FindObjectsOfType<ResourceGenerator>().First(g => g.resourceType == ResourceManager.ResourceType.GOLD).gameObject);
        Assert.True(RunUntil(() => Shows(State.GoToBuild, 1), 2));
        Continue();
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build, 5));
        Assert.Equal(State.BuildFirstRoom, TutorialManager.tutorialState);
    }

    [Fact]
    public void SavedProgressComesBackAtTheNextLogin()
    {
        StartWithTutorial("Bea");
        TutorialManager.tutorialState = State.AttackResult;    // as after an attack in the tutorial
        Click(Find<UIAttackResults>(), "Continue");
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
