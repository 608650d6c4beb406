/*
 * Base controller for each scene's UI, and the path that every scene change goes through. Awake
 * makes the newest instance the singleton and loads the UI scene additively only once, guarded by
 * a static flag. Each To method sets StaticGameUtility state and starts ChangeViewTo. Unless the
 * change is forced, ChangeViewTo stores the camera position in PlayerPrefs, lets the subclass
 * react in OnLeaveView and waits 0.15 s before loading the scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class GUIViewController : MonoBehaviour {


	public const string cameraXPosPref = "camera_pos_x";
	public const string cameraYPosPref = "camera_pos_y";

	public GUIViewController.ViewMode currentViewMode;

	private static GUIViewController singleton = null;
	
	public static GUIViewController GetSingleton(){
		// The lazy lookup covers calls made before any Awake has run or after the stored instance
		// has been destroyed.
		if (!singleton) {
			singleton = FindObjectOfType<GUIViewController>();
		}
		return singleton;
	}

	// Use this for initialization
	void Awake () {
		LoggingHelper.Logger.LogView(currentViewMode.ToString());
		singleton = this;
		if (!GameViewController.uiCreated) {
			Application.LoadLevelAdditive("UI");
			GameViewController.uiCreated = true;
		}
		NetworkManager.GetSingleton();
	}
	
	protected virtual void Start () {
	}

	public void OnConstructionInitialized(){
		CenterCamera (true);
	}

	public void CenterCamera(bool restoreSaved){
		// Puts the main camera back where ChangeViewTo saved it, else frames the whole castle.
		if (restoreSaved && Camera.main != null && PlayerPrefs.HasKey (cameraXPosPref) && PlayerPrefs.HasKey (cameraYPosPref)) {
			Camera.main.transform.position = new Vector3 (PlayerPrefs.GetFloat (cameraXPosPref), PlayerPrefs.GetFloat (cameraYPosPref), Camera.main.transform.position.z);
		} else if (PinchZoom.GetSingleton () != null) {
			PinchZoom.GetSingleton ().ViewEntireCastle ();
		}
	}

	// Update is called once per frame
	void Update () {

	}


    private IEnumerator ChangeViewTo(ViewMode mode, bool forceChange=false)
    {
        // Asking for the current view only logs a warning; no scene is loaded.
        if (currentViewMode == mode)
        {
            Debug.LogWarning("Tried to change to same scene. From " + currentViewMode + " to " + mode);
            yield break;
        }
		// Forced changes, used for the sync error and server blocks screens and optionally for the
		// start screen, skip saving the camera and skip OnLeaveView.
		if (!forceChange) {
						if (Camera.main != null) {
								PlayerPrefs.SetFloat (cameraXPosPref, Camera.main.transform.position.x);
								PlayerPrefs.SetFloat (cameraYPosPref, Camera.main.transform.position.y);
						}

						OnLeaveView ();
						yield return new WaitForSeconds(0.15f);
				}
        switch (mode)
        {
            case ViewMode.ATTACK:
                Application.LoadLevel("Attack");
                break;
            case ViewMode.BUILD:
                Application.LoadLevel("Build");
                break;
            case ViewMode.MAIN:
                Application.LoadLevel("Main");
                break;
            case ViewMode.VALIDATE:
                Application.LoadLevel("Validate");
                break;
		case ViewMode.START:
			Application.LoadLevel("StartScreen");
			break;
		case ViewMode.SERVER_SYNC_ERROR:
			Application.LoadLevel("SyncError");
			break;
		case ViewMode.SELECT_TARGET:
			Application.LoadLevel("SelectTarget");
			break;
		case ViewMode.FIND_OPPONENT:
			Application.LoadLevel("FindOpponent");
			break;
		case ViewMode.SERVER_BLOCKS:
			Application.LoadLevel("ServerBlocks");
			break;
        }
    }
    
	public void ToBuild()
	{
		// Coming from validation, the sketch is kept as it is. Otherwise the live castle and
		// economy are serialized, copied into the sketch and selected through useSketch.
		if (currentViewMode != ViewMode.VALIDATE) {
			StaticGameUtility.castleData = ConstructionSingleton.GetSingleton ().SerializeConstruction ();
			StaticGameUtility.economyData = ConstructionSingleton.GetSingleton ().SerializeEconomy ();
			StaticGameUtility.economyData.resourceMaterialModel.woodCount = ConstructionInventory.GetSingleton ().GetFreeMaterialCount (ConstructionPiece.PieceType.WOOD);
			StaticGameUtility.economyData.resourceMaterialModel.stoneCount = ConstructionInventory.GetSingleton ().GetFreeMaterialCount (ConstructionPiece.PieceType.STONE);
			StaticGameUtility.CopyCastleToSketch ();
			StaticGameUtility.useSketch = true;
		}
		StartCoroutine(ChangeViewTo(ViewMode.BUILD));
	}
	
	public void ToMain()
	{
		StaticGameUtility.useSketch = false;
		StartCoroutine(ChangeViewTo(ViewMode.MAIN));
	}
	
	public void ToAttack()
	{
		StartCoroutine(ChangeViewTo(ViewMode.ATTACK));
	}

	public void ToValidate()
	{
		StaticGameUtility.useSketch = true;
		StartCoroutine(ChangeViewTo(ViewMode.VALIDATE));
	}

	public void ToStart(bool force = false) {
		StartCoroutine (ChangeViewTo (ViewMode.START, force));
	}

	public void ServerSyncError() {
		StartCoroutine (ChangeViewTo (ViewMode.SERVER_SYNC_ERROR, true));
	}

	public void ToServerBlocks(string message) {
		StartCoroutine (ChangeViewTo (ViewMode.SERVER_BLOCKS, true));
	}

	public void ToSelectTarget() {
		StartCoroutine (ChangeViewTo (ViewMode.SELECT_TARGET));
	}

	public void ToFindOpponent() {
		StartCoroutine (ChangeViewTo (ViewMode.FIND_OPPONENT));
	}

	void OnApplicationQuit(){
		// The saved camera position is deleted on quit so that it does not outlive the session.
		PlayerPrefs.DeleteKey (cameraXPosPref);
		PlayerPrefs.DeleteKey (cameraYPosPref);
	}

	protected virtual void OnLeaveView(){
	}

	public enum ViewMode{MAIN, BUILD, ATTACK, VALIDATE, START, SERVER_SYNC_ERROR, SELECT_TARGET, FIND_OPPONENT, SERVER_BLOCKS, INIT};
}
