/*
 * Every frame, copies field of view, orthographic mode and orthographic size from targetCamera
 * onto this object's camera, which is fetched in OnEnable. The clip planes are copied too unless
 * ignoreClipPlanes is set.
 */
using UnityEngine;

public class CopyCameraFeatures : MonoBehaviour {

    public Camera targetCamera;

    Camera me;
    public bool ignoreClipPlanes;
    void OnEnable()
    {
        me = GetComponent<Camera>();
    }

	void Update () {
        me.fieldOfView = targetCamera.fieldOfView;
        if (!ignoreClipPlanes)
        {
            me.nearClipPlane = targetCamera.nearClipPlane;
            me.farClipPlane = targetCamera.farClipPlane;
        }
        me.orthographic = targetCamera.orthographic;
        me.orthographicSize = targetCamera.orthographicSize;
	}
}
