// Start the game, register a new player, log in as a returning one.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameWorld
{
    [Fact]
    public void RefusedNameShowsTheLocalizedDialogAndOkLetsThePlayerRetry()
    {
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(() => View == GameViewController.GameView.Register));
        Assert.Equal("UI", Application.loadedLevelName);
        // An empty name is refused, and the button stays disabled while the error dialog is up.
        Scenes.register.OnUserNameChanged("");
        Click(Scenes.register.registerButton);
        Assert.False(Scenes.register.registerButton.interactable);
        UIDialogWindow dialog = Find<UIDialogWindow>();
        Assert.True(RunUntil(() => dialog.window.activeSelf));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("register.error.name_empty"), dialog.text.text);
        // The text must be localized, not the key shown as is.
        Assert.NotEqual("register.error.name_empty", dialog.text.text);

        // The dialog's only button closes it and enables registering again.
        Click(dialog.window.GetComponentsInChildren<Button>().Single());
        Assert.True(Scenes.register.registerButton.interactable);
        Assert.False(dialog.window.activeSelf);
    }

    [Fact]
    public void RegisteredPlayerKeepsTheUidAndLogsInAgainToMain()
    {
        StartAndRegister("Alice");
        long uid = ClientConfig.uid;
        Assert.NotEqual(0, uid);
        Assert.Equal("Alice", StaticGameUtility.username);

        // After a restart the stored uid logs in without registering. It reaches the castle with
        // its throne room, the starting 600 gold and an empty battle log.
        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Assert.Equal(uid, ClientConfig.uid);
        Assert.Equal("Alice", StaticGameUtility.username);
        Assert.Contains(ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>(), b => b.type == BuildingPiece.BuildingType.THRONE_ROOM);
        Assert.Equal(600, ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.GOLD));
        Assert.Empty(StaticGameUtility.battleLog);
    }
}
