// The options and the English texts.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameWorld
{
    /// <summary>
    /// Looked up by name on each access, so the scene needs an object named "UI camera" that has a
    /// Camera.
    /// </summary>
    static Camera UICamera { get { return GameObject.Find("UI camera").GetComponent<Camera>(); } }

    static UIOptions StartToRegister()
    {
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(() => View == GameViewController.GameView.Register));
        return Find<UIOptions>();
    }

    [Fact]
    public void OptionsChangeVolumeUIScaleAndTiltAndComeBackOnTheNextStart()
    {
        UIOptions options = StartToRegister();
        Assert.Equal(new[] { 0.5f, 0.5f }, new[] { AudioManager.effectVolume, AccelerationPanning.tiltFactor });
        // By default the orthographic size is half the screen height, which maps one world unit to
        // one pixel.
        Assert.Equal(Screen.height / 2f, UICamera.orthographicSize);

        options.audioVolumeSlider.value = 8;
        options.uiScaleSlider.value = 4;
        options.tiltSlider.value = 0.25f;
        // The volume slider counts in tenths, so 8 gives 0.8, while the tilt value is used as is.
        Assert.Equal(new[] { 0.8f, 0.25f }, new[] { AudioManager.effectVolume, AccelerationPanning.tiltFactor });
        Assert.True(UICamera.orthographicSize < Screen.height / 2f);
        float scaledSize = UICamera.orthographicSize;

        // After a restart, both the settings and the slider positions come back, so they are
        // stored across runs.
        Restart();
        options = StartToRegister();
        Assert.Equal(new[] { 0.8f, 0.25f }, new[] { AudioManager.effectVolume, AccelerationPanning.tiltFactor });
        Assert.Equal(scaledSize, UICamera.orthographicSize);
        Assert.Equal(new[] { 8f, 4f, 0.25f }, new[] { options.audioVolumeSlider.value, options.uiScaleSlider.value, options.tiltSlider.value });
    }

    [Fact]
    public void EnglishTextsReachLabelsAndRoomNames()
    {
        StartAndRegister("Gwen");
        Assert.Equal("Build", UI.GetComponentsInChildren<Button>().Single(b => b.name == "Build button").GetComponentInChildren<Text>().text);
        GameViewData data = Find<GameViewData>();
        Assert.Equal("Gold mine", data.GetRoomInfo(BuildingPiece.BuildingType.GOLD_GENERATOR).displayName);
        // Sixteen rooms have a translated name rather than their fallback key, which for
        // GOLD_GENERATOR would be building.gold_generator.name.
        Assert.Equal(16, data.roomInfos.Count(r => r.displayName != "building." + r.buildingType.ToString().ToLower() + ".name"));
        Assert.Equal("Welcome, Gwen! This land is yours to rule.", GameViewBehaviour.GetLocalizedText("tutorial.welcome.1"));
        // An unknown key comes back unchanged.
        Assert.Equal("no.such.key", GameViewBehaviour.GetLocalizedText("no.such.key"));
    }
}
