using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameWorld
{
    [Fact]
    public void StartShowsTheRegisterViewForANewPlayer()
    {
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(() => View == GameViewController.GameView.Register));
        Assert.Equal("UI", Application.loadedLevelName);
        Assert.True(Scenes.register.registerButton.interactable);
    }

    [Fact]
    public void RegisterReachesMainWithTheCastleAndKeepsTheUid()
    {
        StartAndRegister("Alice");
        Assert.NotEqual(0, ClientConfig.uid);
        Assert.Equal("Alice", StaticGameUtility.username);
        Assert.Contains(ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>(), b => b.type == BuildingPiece.BuildingType.THRONE_ROOM);
        Assert.Equal(600, ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.GOLD));
    }

    [Fact]
    public void RefusedNameShowsTheLocalizedDialogAndOkLetsThePlayerRetry()
    {
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(() => View == GameViewController.GameView.Register));
        Scenes.register.OnUserNameChanged("");
        Scenes.register.OnRegisterClicked();
        Assert.False(Scenes.register.registerButton.interactable);
        Assert.True(RunUntil(() => Scenes.dialog.window.activeSelf));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("register.error.name_empty"), Scenes.dialog.text.text);
        Assert.NotEqual("register.error.name_empty", Scenes.dialog.text.text);

        Button ok = Scenes.dialog.window.GetComponentsInChildren<Button>().Single();
        ok.onClick.Invoke();
        Assert.True(Scenes.register.registerButton.interactable);
        Assert.False(Scenes.dialog.window.activeSelf);
    }

    [Fact]
    public void ReturningPlayerLogsInToMainWithCastleResourcesAndBattleLog()
    {
        StartAndRegister("Bob");
        long uid = ClientConfig.uid;
        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Assert.Equal(uid, ClientConfig.uid);
        Assert.Equal("Bob", StaticGameUtility.username);
        Assert.Equal(600, ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.GOLD));
        Assert.Empty(StaticGameUtility.battleLog);
    }
}
