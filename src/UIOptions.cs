/*
 * Loads audio volume, UI scale and camera tilt from PlayerPrefs, mirrors them onto the sliders and
 * pushes each value to its consumer. Slider callbacks convert the new value, apply it and save it
 * back under the same key.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOptions : GameViewBehaviour {
    private bool popped;
    public Slider audioVolumeSlider;
    public Slider uiScaleSlider;
    public Slider tiltSlider;

    private float audioVolume;
    private int uiScale;
    private float cameraTilt;

    private void Start() {
        // Defaults on first run are volume 0.5, scale 2 and tilt 0.5.
        audioVolume = PlayerPrefs.GetFloat("options.audio_volume", 0.5f);
        uiScale = PlayerPrefs.GetInt("options.ui_scale", 2);
        cameraTilt = PlayerPrefs.GetFloat("options.camera_tilt", 0.5f);

        // The volume slider holds ten times the stored volume, so 0.5 shows as 5;
        // OnAudioVolumeChanged divides by 10 to undo this.
        audioVolumeSlider.value = audioVolume * 10;
        uiScaleSlider.value = uiScale;
        tiltSlider.value = cameraTilt;

        // Each Set call also writes the loaded value back to PlayerPrefs.
        SetAudioVolume();
        SetUIScale();
        SetCameraTilt();
    }

    public void TogglePop() {
        popped = !popped;
        animator.SetBool("popped", popped);
    }

    public void OnAudioVolumeChanged(float newVolume) {
        audioVolume = newVolume / 10;

        SetAudioVolume();
    }

    public void OnUIScaleChanged(float newScale) {
        // The cast truncates, so a slider value of 2.9 gives scale 2.
        uiScale = (int) newScale;

        SetUIScale();
    }

    public void OnCameraTiltChanged(float newTilt) {
        cameraTilt = newTilt;

        SetCameraTilt();
    }

    private void SetUIScale() {
        uiCamera.SetScale(uiScale);
        PlayerPrefs.SetInt("options.ui_scale", uiScale);
    }

    private void SetAudioVolume() {
        AudioManager.effectVolume = audioVolume;
        PlayerPrefs.SetFloat("options.audio_volume", audioVolume);
    }

    private void SetCameraTilt() {
        AccelerationPanning.tiltFactor = cameraTilt;
        PlayerPrefs.SetFloat("options.camera_tilt", cameraTilt);
    }
}
