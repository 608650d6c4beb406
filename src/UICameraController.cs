/*
 * Sits on the UI camera and makes itself GameViewBehaviour.uiCamera in Awake. SetScale sets the
 * camera's size for the UI scale chosen in the options, measured from the size it had at Awake.
 */
using UnityEngine;

public class UICameraController : GameViewBehaviour {
    // UIOptions' default scale, which keeps the size the camera had at Awake.
    const int defaultScale = 2;
    // How much each step of the scale enlarges or shrinks the UI.
    const float scaleStep = 0.1f;

    public Camera cam;

    float sizeAtAwake;

    protected override void Awake() {
        base.Awake();
        if (cam == null) {
            cam = GetComponent<Camera>();
        }
        sizeAtAwake = cam.orthographicSize;
        uiCamera = this;
    }

    public void SetScale(int scale) {
        // A larger scale shows a smaller part of the canvas, so the UI looks bigger.
        cam.orthographicSize = sizeAtAwake / (1f + (scale - defaultScale) * scaleStep);
    }
}
