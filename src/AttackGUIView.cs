/*
 * On leaving the attack view, deletes the camera position that ChangeViewTo has just stored and
 * saves troop housing data after the attack.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttackGUIView : GUIViewController {


	protected override void OnLeaveView ()
	{
		base.OnLeaveView ();
		PlayerPrefs.DeleteKey (GUIViewController.cameraXPosPref);
		PlayerPrefs.DeleteKey (GUIViewController.cameraYPosPref);
		SaveGameStateManager.GetSingleton().SaveTroopHousingDataAfterAttack();
	}
}
