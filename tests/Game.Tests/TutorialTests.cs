// The tutorial steps through its states as objectives complete, saves its progress and resumes from it.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = TutorialManager.TutorialState;

public class TutorialTests : GameWorld
{
    /// <summary>
    /// Set again after each start, because a restart replaces the dialog.
    /// </summary>
    TutorialDialogController dialog;

    static string Key(State state, int line)
    {
        return "tutorial." + Regex.Replace(state.ToString(), "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant() + "." + line;
    }

    void StartWithTutorial(string name = null)
    {
        // With a name a new player registers; without one the first scene loads and the stored
        // player logs in.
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

    // The castle is saved with the tutorial state it is in; the program starts anew and logs in.
    void SaveStateAndLogInAgain(State state)
    {
        TutorialManager.tutorialState = state;
        SaveGameStateManager.GetSingleton().OnCastleChanged(true);
        // Half a second lets the save reach the server before the restart.
        Host.RunFor(0.5f);
        Restart();
        StartWithTutorial();
    }

    bool Shows(State state, int line)
    {
        // A line counts as shown only when the label holds exactly its localized text.
        return dialog.dialogLabel.text == GameViewBehaviour.GetLocalizedText(Key(state, line));
    }

    static string RoomPositions()
    {
        // Joins every room's id and position, ordered by id, so two castles can be compared as one
        // string across a restart.
        return string.Join(" ", ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().OrderBy(b => b.id).Select(b => b.id + b.transform.position));
    }

    // The gold mine's tap that the gold line waits for, after an hour away.
    static void Collect()
    {
        // An hour's jump fills the mine, so the tap collects.
        Helper.debugJumpedTime += 3600;
        Tap(UnityEngine.Object.FindObjectsOfType<ResourceGenerator>().First(g => g.resourceType == ResourceManager.ResourceType.GOLD).gameObject);
    }

    // Asks for validation from the Build view and waits for its outcome: the castle stands.
    static void ValidatesWithSuccess()
    {
        Animator outcome = Find<UIValidate>().GetComponent<Animator>();
        outcome.SetBool("success", false);   // the stand-in keeps a trigger set: only this validation's outcome counts
        outcome.SetBool("failure", false);
        Click(UI, "Validate button");
        // Waits up to 20 seconds for either outcome, then requires success.
        Assert.True(RunUntil(() => RoomsTests.Ended("success") || RoomsTests.Ended("failure"), 20));
        Assert.True(RoomsTests.Ended("success"));
    }

    [Fact]
    public void NewPlayerFollowsTheTutorialToItsFirstRoomWhichValidatesThenAndAtTheNextLogin()
    {
        StartWithTutorial("Ann");
        Assert.True(RunUntil(() => Shows(State.Welcome, 1), 2));
        Assert.Equal(State.Welcome, TutorialManager.tutorialState);
        Assert.StartsWith("Welcome, Ann!", dialog.dialogLabel.text);
        Assert.True(dialog.characters[0].activeSelf && dialog.tapToContinue.activeSelf && dialog.interactionBlocker.gameObject.activeSelf);
        Assert.Equal(10000, ConstructionSingleton.GetSingleton().transform.position.y);   // out of sight while the welcome is read
        // The first tap brings the castle back from y = 10000 into view.
        Continue();
        Assert.Equal(new Vector3(0, 0.5f, 0), ConstructionSingleton.GetSingleton().transform.position);
        Continue();  // a second tap on the same line is not counted
        // The dialog hides before it shows the next line.
        Assert.True(dialog.GetComponent<Animator>().GetBool("hide"));
        Assert.True(RunUntil(() => Shows(State.Welcome, 2), 2));
        // The second line stays up after a second, because lines without a task wait for a tap.
        Host.RunFor(1);
        Assert.True(Shows(State.Welcome, 2));
        Continue();
        Assert.True(RunUntil(() => Shows(State.GoldGeneratorIntroduction, 1), 2));
        Assert.Equal(State.GoldGeneratorIntroduction, TutorialManager.tutorialState);

        Assert.False(dialog.tapToContinue.activeSelf);
        Continue();  // a line that waits for its task does not advance on a tap
        Host.RunFor(1);
        Assert.Equal(State.GoldGeneratorIntroduction, TutorialManager.tutorialState);
        // Kept so the positions can be compared after the restart below.
        string positions = RoomPositions();
        Collect();   // saves the castle
        Assert.True(RunUntil(() => Shows(State.GoToBuild, 1), 2));
        Host.RunFor(0.5f);

        Restart();   // nothing saved the tutorial's progress yet: it starts again
        StartWithTutorial();
        Assert.Equal(positions, RoomPositions());
        // Both welcome lines replay after the restart.
        for (int line = 1; line <= 2; line++)
        {
            Assert.True(RunUntil(() => Shows(State.Welcome, line), 2));
            Continue();
        }
        Assert.True(RunUntil(() => Shows(State.GoldGeneratorIntroduction, 1), 2));
        Collect();
        Assert.True(RunUntil(() => Shows(State.GoToBuild, 1), 2));
        Continue();
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build && Shows(State.BuildFirstRoom, 1), 5));
        Host.RunFrames(2);
        // Dropped at (-3, 1, 0), the first room snaps to (-4, 2, 0) and costs 200 gold.
        int gold = Gold;
        BuildTests.DragRoom(BuildTests.Button(BuildingPiece.BuildingType.SLEEPING_QUARTERS), new Vector3(-3, 1, 0));
        BuildingPiece room = RoomsTests.Room(BuildingPiece.BuildingType.SLEEPING_QUARTERS);
        Assert.Equal(new Vector3(-4, 2, 0), room.transform.position);   // where the tutorial asks
        Assert.Equal(gold - 200, Gold);
        // Each of these three lines advances on a tap.
        foreach (State state in new[] { State.SelectWood, State.BuildFirstWalls, State.FirstValidate })
        {
            Assert.True(RunUntil(() => Shows(state, 1), 2));
            Continue();
        }
        Assert.True(RunUntil(() => Shows(State.ReturnToMain, 1), 2));
        ValidatesWithSuccess();
        Click(Find<UIValidate>(), "Confirm");
        Assert.True(RunUntil(CastleShown, 5));
        positions = RoomPositions();

        FinishTutorialAndRestart();
        StartWithTutorial();
        // At the next login the castle is unchanged and still validates.
        Assert.Equal(positions, RoomPositions());
        Click(UI, "Build button");
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build, 5));
        ValidatesWithSuccess();
    }

    [Fact]
    public void SavedProgressComesBackAtTheNextLogin()
    {
        StartWithTutorial("Bea");
        TutorialManager.tutorialState = State.AttackResult;    // as after an attack in the tutorial
        // Continue on the results advances the tutorial to GoToBuildAgain, which is saved within
        // the next half second.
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
        SaveStateAndLogInAgain(State.ReturnToMain);
        // ReturnToMain is not resumed as it stands: the tutorial goes back to BuildFirstRoom in
        // the Build view.
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build, 5));
        Assert.Equal(State.BuildFirstRoom, TutorialManager.tutorialState);
    }

    [Fact]
    public void TheTutorialPlayedInOneGoGoesFromTheFirstRoomThroughTheAttackTheNestAndTheTrainingToTheEnd()
    {
        StartWithTutorial("Tim");
        // Starts from BuildFirstRoom through a saved state, skipping the welcome and gold lines.
        SaveStateAndLogInAgain(State.BuildFirstRoom);
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build && Shows(State.BuildFirstRoom, 1), 5));
        Host.RunFrames(2);
        BuildTests.DragRoom(BuildTests.Button(BuildingPiece.BuildingType.SLEEPING_QUARTERS), new Vector3(-3, 1, 0));
        Assert.True(RunUntil(() => Shows(State.SelectWood, 1), 2));
        Continue();
        Assert.True(RunUntil(() => Shows(State.BuildFirstWalls, 1), 2));
        BuildTests.Draw(-6, 0, -6, 4);   // two posts and a roof around the first room at (-4, 2)
        BuildTests.Draw(-2, 0, -2, 4);
        BuildTests.Draw(-6, 4, -2, 4);
        Assert.NotNull(BuildTests.WallBetween(-6, 4, -2, 4));
        Assert.NotNull(BuildTests.WallBetween(-6, 0, -6, 4));
        Assert.NotNull(BuildTests.WallBetween(-2, 0, -2, 4));
        Continue();
        Assert.True(RunUntil(() => Shows(State.FirstValidate, 1), 2));
        Continue();
        Assert.True(RunUntil(() => Shows(State.ReturnToMain, 1), 2));
        ValidatesWithSuccess();
        Click(Find<UIValidate>(), "Confirm");   // Main starts the first room's construction; the enemy attacks at once

        Assert.True(RunUntil(() => View == GameViewController.GameView.Attack && Shows(State.WatchAttack, 1), 5));
        Host.RunFor(6);   // the enemy's whelps come and the fire tower defends
        Helper.debugJumpedTime += 20;
        Assert.True(RunUntil(() => Shows(State.RevengeAttack, 1), 30));
        // The revenge attack targets the PvE castle loaded from the pve_tutorial resource, with
        // three stones to fire.
        Assert.True(RunUntil(() => View == GameViewController.GameView.Attack && Shows(State.SelectAmmo, 1) && AttackInventory.GetSingleton() != null
            && AttackInventory.GetSingleton().GetCurrentCount(AerialLauncher.AmmoType.AMMO_STONE) == 3, 30));
        Assert.True(StaticGameUtility.targetCastle.isPve());
        var level = SaveGameStateManager.ParseStringToConstructionData(((TextAsset)Resources.Load("pve_tutorial")).text);
        Assert.Equal(level.buildings.Count, ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length);
        Host.Frame();
        UIAttack attack = Find<UIAttack>();
        Click(attack.ammoButtons.First(b => b.ammoType == AerialLauncher.AmmoType.AMMO_STONE).GetComponent<Button>());
        Assert.True(RunUntil(() => Shows(State.FireAtCastle, 1), 2));
        Vector3 start = new Vector3(640, 360, 0);
        // A drag from (640, 360) towards the lower left fires one stone, leaving two of the three.
        DragOn(AttackSurface, start, start + new Vector3(-40, -40, 0));
        Assert.Equal(2, AttackInventory.GetSingleton().GetCurrentCount(AerialLauncher.AmmoType.AMMO_STONE));
        Assert.True(RunUntil(() => Shows(State.SelectWhelp, 1), 2));
        Click(attack.troopButtons[0].GetComponent<Button>());
        Assert.True(RunUntil(() => Shows(State.DeployTroops, 1), 2));
        // Tapping at the screen point of world (5, 2, 0) deploys one whelp.
        TapAt(AttackSurface, Camera.main.WorldToScreenPoint(new Vector3(5, 2, 0)));
        Assert.NotNull(Find<FlyingSoldierController>());
        Assert.True(RunUntil(() => Shows(State.FinishAttack, 1), 2));
        Click(UI, "Retreat");
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults && Shows(State.AttackResult, 1), 5));
        Click(Find<UIAttackResults>(), "Continue");
        Assert.True(RunUntil(() => Shows(State.GoToBuildAgain, 1) && CastleShown(), 5));
        Assert.True(RoomsTests.Room(BuildingPiece.BuildingType.SLEEPING_QUARTERS).isBuilt);   // its construction started before the attack

        Continue();   // at once
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build && Shows(State.BuildNest, 1), 5));
        Host.RunFrames(2);
        // Dropped at (-3, 6, 0), the nest snaps to (-4, 7, 0) and rests on the roof wall drawn
        // earlier.
        BuildTests.DragRoom(BuildTests.Button(BuildingPiece.BuildingType.NEST), new Vector3(-3, 6, 0));
        BuildingPiece nest = RoomsTests.Room(BuildingPiece.BuildingType.NEST);
        Assert.Equal(new Vector3(-4, 7, 0), nest.transform.position);   // where the tutorial asks
        Assert.Equal(BuildTests.WallBetween(-6, 4, -2, 4), nest.GetComponent<SnappingMovableObject>().connectedPiece);   // it rests on the roof
        Assert.True(RunUntil(() => Shows(State.VerifyAgain, 1), 2));
        ValidatesWithSuccess();
        Click(Find<UIValidate>(), "Confirm");
        Assert.True(RunUntil(() => CastleShown() && Shows(State.TrainWhelps, 1), 5));
        nest = RoomsTests.Room(BuildingPiece.BuildingType.NEST);
        Helper.debugJumpedTime += 5;   // GoToTrain completes the first troop housing it finds, the first room: the nest takes its build time
        Assert.True(RunUntil(() => nest.isBuilt, 2));
        Tap(nest.gameObject);
        Click(Find<UIRoomInspectWindow>(), "Train");
        // Queuing one whelp for training completes the tutorial, and the half second after it lets
        // that state be saved.
        Click(Find<UITrainWindow>().units[0], "Train");
        Assert.Single(nest.GetComponent<TroopTrainer>().trainingQueue);
        Assert.True(RunUntil(() => TutorialManager.tutorialState == State.Done, 2));
        Host.RunFor(0.5f);

        Restart();
        StartWithTutorial();
        Assert.Equal(State.Done, TutorialManager.tutorialState);   // saved on the server
    }
}
