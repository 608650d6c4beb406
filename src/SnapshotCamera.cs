using UnityEngine;

public class SnapshotCamera : GameViewBehaviour, ITakeBlurSnapshotHandler {

	Camera cam;

	void Awake () 
	{
		base.Awake();
		cam = GetComponent<Camera>();
	}

	void Update()
	{
		Shader.SetGlobalTexture("_BlurSnapshot", cam.targetTexture);
	}

	public void OnTakeBlurSnapshot()
	{
		cam.enabled = true;
	}

	void OnPostRender()
	{
		//We only need one camera snapshot, so disable it after capturing
		cam.enabled = false;
	}
}
