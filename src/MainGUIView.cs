using UnityEngine;

/// <summary>
/// Uses GUIViewController's behaviour; on leaving the main view, the castle and economy changes
/// still waiting to be posted are posted at once, before the scene that holds them is unloaded.
/// </summary>
public class MainGUIView : GUIViewController {

	protected override void OnLeaveView(){
		SaveGameStateManager.GetSingleton ().FlushChanges ();
	}
}
