// Jobs 17 and 18: the options and the English texts.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameWorld
{
    static Slider Slider(GameObject parent, string name, float min, float max, UnityEngine.Events.UnityAction<float> changed)
    {
        var go = new GameObject(name, typeof(Slider));
        go.transform.SetParent(parent.transform, false);
        Slider slider = go.GetComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.onValueChanged.AddListener(changed);
        return slider;
    }

    // The options panel of the Main view, with its sliders wired to UIOptions as the scene wires them.
    static UIOptions Options(GameObject ui)
    {
        GameObject main = Scenes.View(ui, GameViewController.GameView.Main);
        var go = new GameObject("Options", typeof(Animator));
        go.transform.SetParent(main.transform, false);
        UIOptions options = go.AddComponent<UIOptions>();
        options.audioVolumeSlider = Slider(go, "Volume", 0, 10, options.OnAudioVolumeChanged);
        options.uiScaleSlider = Slider(go, "UI scale", 0, 4, options.OnUIScaleChanged);
        options.tiltSlider = Slider(go, "Tilt", 0, 1, options.OnCameraTiltChanged);
        return options;
    }

    static Camera UICamera { get { return GameObject.Find("UI camera").GetComponent<Camera>(); } }

    [Fact]
    public void OptionsChangeVolumeUIScaleAndTiltAndComeBackOnTheNextStart()
    {
        UIOptions options = Options(CastleTests.LoadUI());
        float size = UICamera.orthographicSize;
        Host.Frame();
        Assert.Equal(new[] { 0.5f, 0.5f }, new[] { AudioManager.effectVolume, AccelerationPanning.tiltFactor });
        Assert.Equal(size, UICamera.orthographicSize);

        options.audioVolumeSlider.value = 8;
        options.uiScaleSlider.value = 4;
        options.tiltSlider.value = 0.25f;
        Assert.Equal(new[] { 0.8f, 0.25f }, new[] { AudioManager.effectVolume, AccelerationPanning.tiltFactor });
        Assert.True(UICamera.orthographicSize < size);
        float scaledSize = UICamera.orthographicSize;

        Restart();
        options = Options(CastleTests.LoadUI());
        Host.Frame();
        Assert.Equal(new[] { 0.8f, 0.25f }, new[] { AudioManager.effectVolume, AccelerationPanning.tiltFactor });
        Assert.Equal(scaledSize, UICamera.orthographicSize);
        Assert.Equal(new[] { 8f, 4f, 0.25f }, new[] { options.audioVolumeSlider.value, options.uiScaleSlider.value, options.tiltSlider.value });
    }

    static Text Text(GameObject parent, string text)
    {
        var go = new GameObject(text, typeof(Text));
        go.transform.SetParent(parent.transform, false);
        go.GetComponent<Text>().text = text;
        return go.GetComponent<Text>();
    }

    [Fact]
    public void EnglishTextsReachLabelsAndRoomNames()
    {
        GameObject ui = CastleTests.LoadUI();
        Text build = Text(Scenes.View(ui, GameViewController.GameView.Main), "main.build");
        build.gameObject.AddComponent<LanguageLabel>();
        CastleTests.Register("Gwen");

        Assert.Equal("Build", build.text);
        GameViewData data = ui.GetComponentInChildren<GameViewData>();
        Assert.Equal("Gold mine", data.GetRoomInfo(BuildingPiece.BuildingType.GOLD_GENERATOR).displayName);
        Assert.Equal(16, data.roomInfos.Count(r => r.displayName != "building." + r.buildingType.ToString().ToLower() + ".name"));
        Assert.Equal("Welcome, Gwen! This land is yours to rule.", GameViewBehaviour.GetLocalizedText("tutorial.welcome.1"));
        Assert.Equal("Build", GameViewBehaviour.GetLocalizedText("MAIN.Build"));
        Assert.Equal("no.such.key", GameViewBehaviour.GetLocalizedText("no.such.key"));
    }
}
