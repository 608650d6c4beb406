/*
 * Keeps the whole castle as children of one scene-wide singleton's transform: connection points,
 * construction pieces and buildings, each found again by a string id. Start loads the saved layout
 * through RestoreCopy, which clears the old children and calls RestoreModel. SerializeConstruction
 * and SerializeEconomy go the other way and walk the children into save models. RestoreModel works
 * in a fixed order: points, then pieces, then buildings, then joints, economy state and roof
 * links, and it ends with RoomSolver and a castle-loaded broadcast. Placing a building is split in
 * two: CanIBuild and BuildBuilding create it, and OnBuildingPlacedSuccessfully charges for it
 * later, keeping it or destroying it by the asynchronous result.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Also handles tutorial callbacks so the castle can be hidden during the welcome step and brought
/// back when a dialog closes.
/// </summary>
public class ConstructionSingleton : GameViewBehaviour, IDisplayTutorialDialogHandler, IEnterTutorialStateHandler {

	/// <summary>
	/// Outcome of a build check. CanIBuild produces Success, TooMany or NoBuilders, and
	/// BuildBuilding passes that value on.
	/// </summary>
	public enum BuildAttemptResult
	{
		Success,
		TooMany,
		NoBuilders,
		NoResource
	}

	/// <summary>
	/// When true, CanIBuild returns Success at once, so the builder and count limits are skipped
	/// for every building type.
	/// </summary>
	public static bool IS_EDITOR = false;
	
	public ConstructionPiece.PieceType selectedPieceType;
	/// <summary>
	/// Set by Awake on the first instance, or filled lazily by GetSingleton through a scene search.
	/// </summary>
	private static ConstructionSingleton singleton;
	public static GameObject copy;
	/// <summary>
	/// Prefabs for the two construction piece types. RestoreModel picks one by PieceType.
	/// </summary>
	public GameObject woodPieceTemplate;
	public GameObject stonePieceTemplate;
	public GameObject connectionPointTemplate;
	/// <summary>
	/// Building prefabs, chosen by GetRoomPrefab for each BuildingType.
	/// </summary>
	public GameObject throneRoomTemplate;
	public GameObject sleepingQuartersTemplate;
	public GameObject alchemistTemplate;
	public GameObject mageRoomTemplate;
	public GameObject armoryTemplate;
	public GameObject goldGeneratorTemplate;
	public GameObject manaGeneratorTemplate;
	public GameObject goldStorageTemplate;
	public GameObject manaStorageTemplate;
	public GameObject archersTowerTemplate;
	public GameObject fireDefTemplate;
	public GameObject iceDefTemplate;
	public GameObject lightningDefTemplate;
	public GameObject builderTemplate;
	public GameObject workshopTemplate;
	public GameObject nestTemplate;
	/// <summary>
	/// Both materials are handed to RoomSolver.SolveRooms at the end of every RestoreModel call.
	/// </summary>
	public Material backdropMaterial;
	public Material buildingBackdropMaterial;

	/// <summary>
	/// Set only when the tutorial enters its Welcome state. OnHideTutorialDialog uses it to decide
	/// whether to move the castle back.
	/// </summary>
	bool castleHiddenForTutorial;
		
	/// <summary>
	/// Returns the cached instance, or searches the scene when the cache is empty or the cached
	/// object was destroyed. The result is null if no instance exists.
	/// </summary>
	public static ConstructionSingleton GetSingleton()
	{
		if(singleton == null) singleton = FindObjectOfType<ConstructionSingleton>();
		return singleton;
	}
		
	/// <summary>
	/// Runs the base Awake first. A second instance destroys its own GameObject at once, so the
	/// first one to wake stays the singleton.
	/// </summary>
	void Awake () 
	{
		base.Awake();
		
		// Destroy any copy and only allow singleton pattern
		if (singleton != null && singleton != this) {
			DestroyImmediate (this.gameObject);
			return;
		} else {
			singleton = this;
		}
	}
	
	/// <summary>
	/// Restores a castle only when both construction and economy data are present. The opponent
	/// flag turns off economy restoration inside RestoreModel.
	/// </summary>
	void Start()
	{
		if (StaticGameUtility.GetCurrentConstructionData() != null && StaticGameUtility.GetCurrentEconomyData() != null) {
			RestoreCopy (StaticGameUtility.GetCurrentConstructionData(), StaticGameUtility.GetCurrentEconomyData(), StaticGameUtility.IsOpponentsCastle());
		}
		UpdateBuildingCounts();

		// This is for when we come into the construction view from the material list
		if (ResourceManager.GetSingleton() != null) {
			// Init runs after the castle exists, so ResourceManager can see the restored
			// generators and storages.
			ResourceManager.GetSingleton().Init();
		}
    }
		
    #region Model Behaviour
		
	/// <summary>
	/// Rebuilds the castle from saved data. Connection points go first, then buildings, then
	/// construction pieces, all with DestroyImmediate so no old object with a reused id is still
	/// around while RestoreModel builds new ones.
	/// </summary>
	public void RestoreCopy (SaveGameStateManager.ConstructionData conData, SaveGameStateManager.EconomyData ecoData, bool attacking)
	{
		// Destroy old pieces
		ConnectionPoint[] currentConnectionPoints = this.gameObject.GetComponentsInChildren<ConnectionPoint> ();
		foreach (ConnectionPoint point in currentConnectionPoints) {
			DestroyImmediate (point.gameObject);
		}
		BuildingPiece[] currentBuildingPieces = this.gameObject.GetComponentsInChildren<BuildingPiece> ();
		foreach (BuildingPiece building in currentBuildingPieces) {
			DestroyImmediate (building.gameObject);
		}
		foreach (ConstructionPiece piece in this.gameObject.GetComponentsInChildren<ConstructionPiece> ()) {
			DestroyImmediate (piece.gameObject);
		}
		
		// Recreate new ones
		RestoreModel (conData, ecoData, attacking);
		// The GUI is told only after the model is fully rebuilt. The physics toggle then runs on
		// the pieces RestoreModel left kinematic.
		GUIViewController.GetSingleton().OnConstructionInitialized();
		
		TogglePhysics.GetSingleton().Toggle();
	}
	
	
	/// <summary>
	/// Returns the game to a fresh start. It clears the client ids, the cached castle and economy
	/// data, and all PlayerPrefs, then destroys every GameObject, this one included, and loads the
	/// Init scene.
	/// </summary>
	public void Reset ()
	{
		ClientConfig.uid = 0;
		ClientConfig.cid = 0;
		
		StaticGameUtility.dataLoaded = false;
		StaticGameUtility.castleData = null;
		StaticGameUtility.economyData = null;
		SaveGameStateManager.Reset ();
		
		PlayerPrefs.DeleteAll();
		
		// Destroy is deferred to the end of the frame, so LoadLevel below still runs even though
		// this object is in the list. Exceptions from single objects are swallowed so one failure
		// does not stop the loop.
		GameObject[] gameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach(GameObject go in gameObjects){
		    try{
		      Destroy(go);
		    }catch{}
		}
		GameViewBehaviour.currentGameView = GameViewController.GameView.None;
		Application.LoadLevel("Init");
	}
	
	
	/// <summary>
	/// Produces a ConstructionData snapshot in three passes over the children: connection points
	/// with their joints, physical construction pieces, then buildings. Links are stored as ids,
	/// not object references.
	/// </summary>
	public SaveGameStateManager.ConstructionData SerializeConstruction()
	{
		SaveGameStateManager.ConstructionData model = new SaveGameStateManager.ConstructionData();
		
		// Put all connectionpoints into the model
		foreach (ConnectionPoint connectionPoint in base.GetComponentsInChildren<ConnectionPoint>()) {
			ConnectionPointModel point = new ConnectionPointModel ();
			point.id = connectionPoint.id;
			// Only x and y are saved. RestoreModel rebuilds points with z = 0.
			point.posX = connectionPoint.gameObject.transform.position.x;
			point.posY = connectionPoint.gameObject.transform.position.y;
			point.isFoundation = connectionPoint.isFoundation;
			// Each joint is saved by the controller that owns it. The controller type decides
			// which list it goes into, and RestoreModel rebuilds each list differently.
			foreach (BreakableHingeJointController hingeJointScript in connectionPoint.GetComponents<BreakableHingeJointController>()) {
				ConnectionPointModel.HingeJointModel hingeJoint = new ConnectionPointModel.HingeJointModel ();
				HingeJoint2D hj = hingeJointScript.controlledJoint; 
				hingeJoint.jointAnchorX = hj.anchor.x;
				hingeJoint.jointAnchorY = hj.anchor.y;
				hingeJoint.jointConnectedAnchorX = hj.connectedAnchor.x;
				hingeJoint.jointConnectedAnchorY = hj.connectedAnchor.y;
				// The connected body must carry a DestroyablePiece, because its id is what
				// RestoreModel looks up in its piece dictionary.
				hingeJoint.connectedBodyId = (hj.connectedBody).gameObject.GetComponent<DestroyablePiece>().id;
				point.hingeJoints.Add (hingeJoint);
			}
			foreach (BreakableJointToJointController jointToJointScript in connectionPoint.GetComponents<BreakableJointToJointController>()) {
				ConnectionPointModel.JointToJointModel jointToJoint = new ConnectionPointModel.JointToJointModel ();
				HingeJoint2D jtj = jointToJointScript.controlledJoint;
				jointToJoint.jointAnchorX = jtj.anchor.x;
				jointToJoint.jointAnchorY = jtj.anchor.y;
				jointToJoint.jointConnectedAnchorX = jtj.connectedAnchor.x;
				jointToJoint.jointConnectedAnchorY = jtj.connectedAnchor.y;
				// Joint-to-joint links point at another ConnectionPoint, so they store a point id,
				// not a piece id.
				jointToJoint.connectedBodyId = (jtj.connectedBody).gameObject.GetComponent<ConnectionPoint>().id;
				point.jointToJoints.Add(jointToJoint);
			}
			foreach (BreakableBuildingJointController buildingJointScript in connectionPoint.GetComponents<BreakableBuildingJointController>()) {
				ConnectionPointModel.BuildingJointModel buildingJoint = new ConnectionPointModel.BuildingJointModel ();
				HingeJoint2D bj = buildingJointScript.controlledJoint;
				buildingJoint.jointAnchorX = bj.anchor.x;
				buildingJoint.jointAnchorY = bj.anchor.y;
				buildingJoint.jointConnectedAnchorX = bj.connectedAnchor.x;
				buildingJoint.jointConnectedAnchorY = bj.connectedAnchor.y;
				buildingJoint.connectedBodyId = (bj.connectedBody).gameObject.GetComponent<DestroyablePiece>().id;
				point.buildingJoints.Add (buildingJoint);
			}
			foreach (ConstructionPiece piece in connectionPoint.pieces) {
				// Destroyed or empty slots in the piece list are skipped, so only live piece ids
				// are saved.
				if (piece != null) {
					point.pieces.Add (piece.id);
				}
			}
			// Add the model to the list
			model.connectionPoints.Add (point);
		}
		
		// Put all the construction pieces into the model
		foreach (ConstructionPiece constructionPiece in base.GetComponentsInChildren<ConstructionPiece>()) {
			// Ignore things like the "Anchor"
			if (constructionPiece.gameObject.GetComponent<Rigidbody2D>() == null) continue;
		
			// Transform the construction piece into a serializable class
			PieceModel piece = new PieceModel ();
			// Pieces without a Rigidbody2D were already skipped above, so every saved piece can
			// have its mass restored.
			piece.id = constructionPiece.id;
			// A missing start or end point would throw here. A saved piece always names both
			// points.
			piece.startPointId = constructionPiece.startPoint.id;
			piece.endPointId = constructionPiece.endPoint.id;
			piece.pieceType = constructionPiece.type;
			piece.level = constructionPiece.pieceLevel;
			piece.posX = constructionPiece.gameObject.transform.position.x;
			piece.posY = constructionPiece.gameObject.transform.position.y;
			piece.scaleX = constructionPiece.gameObject.transform.localScale.x;
			// scaleY holds pieceLength, not the transform's y scale. RestoreModel feeds it back
			// through SetLength.
			piece.scaleY = constructionPiece.pieceLength;
			// The raw quaternion components are stored. RestoreModel rebuilds the quaternion and
			// uses only its Euler z angle.
			piece.rotX = constructionPiece.gameObject.transform.rotation.x;
			piece.rotY = constructionPiece.gameObject.transform.rotation.y;
			piece.rotZ = constructionPiece.gameObject.transform.rotation.z;
			piece.rotW = constructionPiece.gameObject.transform.rotation.w;
			piece.mass = constructionPiece.gameObject.GetComponent<Rigidbody2D>().mass;
			
			// Add the model to the list
			model.pieces.Add (piece);
		}
		
		// Put all the building models into the model
		foreach (BuildingPiece building in base.GetComponentsInChildren<BuildingPiece>()) {
			// Buildings store the ids of the points they own and their locked joints to pieces,
			// along with build and upgrade state.
			BuildingModel rModel = new BuildingModel ();
			rModel.id = building.id;
			rModel.buildingType = building.type;
			rModel.posX = building.transform.position.x;
			rModel.posY = building.transform.position.y;
			rModel.isBuilt = building.isBuilt;
			rModel.level = building.buildingLevel;
			rModel.buildingStartedTimestamp = building.buildingStartedTimestamp;
			rModel.upgradeStartedTimestamp = building.upgradeStartedTimestamp;
			rModel.isUpgrading = building.isUpgrading;
			foreach (ConnectionPoint buildingPoint in building.points) {
				if (buildingPoint != null) {
					rModel.points.Add (buildingPoint.id);
				}
			}
			foreach (UnbreakableRoomToPieceJointController rtpJointsScript in building.GetComponents<UnbreakableRoomToPieceJointController>())
			{
				BuildingModel.UnbreakableJointModel rtpJoint = new BuildingModel.UnbreakableJointModel ();
				HingeJoint2D rtpj = rtpJointsScript.controlledJoint;
				rtpJoint.jointAnchorX = rtpj.anchor.x;
				rtpJoint.jointAnchorY = rtpj.anchor.y;
				rtpJoint.jointConnectedAnchorX = rtpj.connectedAnchor.x;
				rtpJoint.jointConnectedAnchorY = rtpj.connectedAnchor.y;
				rtpJoint.connectedBodyId = (rtpj.connectedBody).gameObject.GetComponent<DestroyablePiece>().id;
				rModel.unbreakableJoints.Add (rtpJoint);
			}
			// Add the model to the list
			model.buildings.Add (rModel);
		}
		
		return model;
	}
	
	public SaveGameStateManager.EconomyData SerializeEconomy()
	{
		SaveGameStateManager.EconomyData ecoData = new SaveGameStateManager.EconomyData();
		
		// Save all the generators
		foreach (ResourceGenerator generator in this.GetComponentsInChildren<ResourceGenerator>()) {
			GeneratorModel rGen = new GeneratorModel();
			rGen.buildingId = generator.gameObject.GetComponent<DestroyablePiece>().id;
			rGen.resourceType = generator.resourceType;
			rGen.gatherTimestamp = generator.gatheredTimestamp;
			ecoData.generators.Add (rGen);
		}
		
		// Save all the storages
		foreach (ResourceStorage storage in this.GetComponentsInChildren<ResourceStorage>()) {
			// Storages save only their resource type. RestoreModel reads nothing back from
			// ecoData.storages.
			StorageModel rStor = new StorageModel();
			rStor.buildingId = storage.gameObject.GetComponent<DestroyablePiece>().id;
			rStor.resourceType = storage.resourceType;
			ecoData.storages.Add (rStor);
		}
		
		// Save all the troop housings
		foreach (TroopHousing housing in this.GetComponentsInChildren<TroopHousing>()) {
			string id = housing.gameObject.GetComponent<DestroyablePiece>().id;
			// One record is written per housed troop. A housing holding three troops gives three
			// TroopHousingModel entries with the same buildingId, and the restore appends each one
			// back.
			foreach (AerialLauncher.AmmoType ammo in housing.housedTroops) {
				TroopHousingModel rHouse = new TroopHousingModel();
				rHouse.buildingId = id;
				rHouse.type = ammo;
				ecoData.troopHousings.Add (rHouse);
			}
		}
		
		// Save all the troop trainers
		foreach (TroopTrainer trainer in this.GetComponentsInChildren<TroopTrainer>()) {
			TroopTrainingModel rTrain = new TroopTrainingModel();
			rTrain.buildingId = trainer.gameObject.GetComponent<DestroyablePiece>().id;
			rTrain.trainingStarted = trainer.trainingStarted;
			// The queue is copied in order, so training resumes in the same sequence.
			foreach (AerialLauncher.AmmoType queuedTroopType in trainer.trainingQueue) {
				rTrain.queuedTroops.Add (queuedTroopType);
			}
			ecoData.troopTrainings.Add (rTrain);
		}
		
		return ecoData;
	}
	
	/// <summary>
	/// Rebuilds the scene from saved data. Objects are registered in two dictionaries, points and
	/// pieces, and joints are created afterwards by id lookup. Any missing id throws
	/// KeyNotFoundException, and a duplicate id throws on Add.
	/// </summary>
	private void RestoreModel (SaveGameStateManager.ConstructionData data, SaveGameStateManager.EconomyData ecoData, bool attacking)
	{
		// Create dictionary for all the model pieces to search by id later
		Dictionary<string, ConnectionPoint> points = new Dictionary<string, ConnectionPoint>();
		Dictionary<string, DestroyablePiece> pieces = new Dictionary<string, DestroyablePiece>();
		
		// A GroundPiece must already be in the scene. It is registered under its own id so that
		// saved foundation and building joints can reference the ground.
		GroundPiece groundPiece = FindObjectOfType<GroundPiece>();
		pieces.Add(groundPiece.id, groundPiece);
		Debug.Log ("Ground position " + groundPiece.transform.position);
				
		// Create all the connection points
		Debug.Log ("Parsing connection points, " + data.connectionPoints.Count);
		// First pass: create every connection point before any piece, because pieces need their
		// start and end points.
		foreach (ConnectionPointModel model in data.connectionPoints) {
			GameObject point = Instantiate (connectionPointTemplate) as GameObject;
			point.transform.parent = this.transform;
			Vector3 position = new Vector3 ();
			position.x = model.posX;
			position.y = model.posY;
			point.transform.position = position;
			// Foundation points are kinematic, which anchors the structure to the world.
			point.GetComponent<Rigidbody2D>().isKinematic = model.isFoundation;
			// Make sure the piece reference is cleared
			ConnectionPoint script = point.GetComponent<ConnectionPoint>();
			script.id = model.id;
			script.isFoundation = model.isFoundation;
			// The template may carry piece references. These are cleared here and refilled in the
			// joint pass below.
			script.pieces.Clear ();
			points.Add (model.id, script);
		}
		
		// Create all the construction pieces
		Debug.Log ("Parsing pieces,  " + data.pieces.Count);
		foreach (PieceModel pieceModel in data.pieces) {
			ConstructionPiece.PieceType type = pieceModel.pieceType;
			GameObject go = null;
			// An unknown piece type throws, which aborts the whole restore.
			switch (type) {
				case ConstructionPiece.PieceType.WOOD:
					go = Instantiate (woodPieceTemplate) as GameObject;
					break;
				case ConstructionPiece.PieceType.STONE:
					go = Instantiate (stonePieceTemplate) as GameObject;
					break;
				default:
				throw new UnityException("Type not yet implemented");
			}
			if (go != null) {
				go.transform.parent = this.transform;
				// Pieces start kinematic so nothing moves while the joints are being built.
				go.GetComponent<Rigidbody2D>().isKinematic = true;
				ConstructionPiece cP = go.GetComponent<ConstructionPiece>();
				cP.pieceLevel = pieceModel.level;
				cP.id = pieceModel.id;
				cP.type = type;
				// Both end points must have been created in the first pass, or the lookup throws.
				cP.startPoint = points[pieceModel.startPointId];
				cP.endPoint = points[pieceModel.endPointId];
				Vector3 position = new Vector3 ();
				position.x = pieceModel.posX;
				position.y = pieceModel.posY;
				go.transform.position = position;
				Quaternion rotation = new Quaternion();
				rotation.x = pieceModel.rotX;
				rotation.y = pieceModel.rotY;
				rotation.z = pieceModel.rotZ;
				rotation.w = pieceModel.rotW;
				// Only the z rotation is applied. For example, stored components (0, 0, 0.7071,
				// 0.7071) give eulerAngles.z = 90.
				cP.SetRotation(rotation.eulerAngles.z);
				cP.SetLength(pieceModel.scaleY);
				go.GetComponent<Rigidbody2D>().mass = pieceModel.mass;
				// Init runs after the level, id, type, end points, transform, length and mass are
				// set.
				cP.Init();
				pieces.Add(cP.id, cP);
			}
		}
		
		// Create all the buildings
		Debug.Log ("Parsing buildings, " + data.buildings.Count);
		// Buildings come after pieces so their locked joints can find a piece or the ground by id.
		// A building can only lock to a building created earlier in this list.
		foreach (BuildingModel buildingModel in data.buildings) {
			GameObject roomPrefab = GetRoomPrefab(buildingModel.buildingType);
			if (roomPrefab != null) {
				GameObject roomObject = Instantiate (roomPrefab) as GameObject;
				// The prefab's own points and placeholders are removed. The saved points already
				// exist and are linked through buildingModel.points.
				foreach(ConnectionPointPlaceHolder cP in roomObject.GetComponentsInChildren<ConnectionPointPlaceHolder>()) {
					DestroyImmediate(cP.gameObject);
				}
				foreach(ConnectionPoint cP in roomObject.GetComponentsInChildren<ConnectionPoint>()) {
					DestroyImmediate(cP.gameObject);
				}
				roomObject.transform.parent = this.transform;
				roomObject.GetComponent<DestroyablePiece>().id = buildingModel.id;
				// The prefab's z is kept, and only x and y come from the save.
				Vector3 position = roomObject.transform.position;
				position.x = buildingModel.posX;
				position.y = buildingModel.posY;
				roomObject.transform.position = position;
				BuildingPiece buildingPiece = roomObject.GetComponent<BuildingPiece>();
				buildingPiece.isBuilt = buildingModel.isBuilt;
				buildingPiece.buildingStartedTimestamp = buildingModel.buildingStartedTimestamp;
				buildingPiece.buildingLevel = buildingModel.level;
				buildingPiece.upgradeStartedTimestamp = buildingModel.upgradeStartedTimestamp;
				buildingPiece.isUpgrading = buildingModel.isUpgrading;
				roomObject.GetComponent<Rigidbody2D>().isKinematic = true;
				// Init runs before the point list is cleared and refilled from the saved ids.
				roomObject.GetComponent<BuildingPiece>().Init();
				buildingPiece.points.Clear ();
				foreach (string pointId in buildingModel.points) {
					buildingPiece.points.Add (points [pointId]);
				}
				if (buildingModel.unbreakableJoints != null) {
					foreach (BuildingModel.UnbreakableJointModel jointModel in buildingModel.unbreakableJoints) {
						// The target must already be registered: the ground, a construction piece,
						// or a building restored earlier.
						DestroyablePiece cP = pieces [jointModel.connectedBodyId];
		
						UnbreakableRoomToPieceJointController jointController = roomObject.gameObject.AddComponent <UnbreakableRoomToPieceJointController> ();
						HingeJoint2D jointHinge = roomObject.gameObject.AddComponent <HingeJoint2D> ();
		
						jointHinge.connectedBody = cP.GetComponent<Rigidbody2D> ();
						jointHinge.anchor = new Vector3 (jointModel.jointAnchorX, jointModel.jointAnchorY);
						jointHinge.connectedAnchor = new Vector3 (jointModel.jointConnectedAnchorX, jointModel.jointConnectedAnchorY);
						// A min and max of 0 lock the hinge, so the building cannot rotate
						// relative to the piece.
						JointAngleLimits2D limits = new JointAngleLimits2D ();
						limits.min = 0;
						limits.max = 0;
						jointHinge.limits = limits;
						jointHinge.useLimits = true;
		
						jointController.controlledJoint = jointHinge;
		
						// If a building has several locked joints, the movable component keeps the
						// last one assigned.
						SnappingMovableObject movableObject = roomObject.GetComponent<SnappingMovableObject>();
						movableObject.jointController = jointController;
						movableObject.connectedPiece = cP;
					}
				}
				pieces.Add(buildingModel.id, roomObject.GetComponent<BuildingPiece>());
			}
		}
		Debug.Log ("Connectin connection points");
		// Second pass over the points, now that every point, piece and building exists. It
		// attaches pieces and recreates the joints.
		foreach (ConnectionPointModel pointModel in data.connectionPoints) {
			//Attach pieces and create joints
			if (!points.ContainsKey (pointModel.id))
				continue;
			ConnectionPoint point = points [pointModel.id];
			if (pointModel.pieces != null) {
				foreach (string pieceId in pointModel.pieces) {
					point.pieces.Add (pieces [pieceId] as ConstructionPiece);
				}
			}
			// Hinges are rebuilt in one of three ways. Foundation points get very strong hinges.
			// Other points get one hinge per saved entry in BUILD or INIT mode, or just the first
			// saved entry otherwise.
			if (pointModel.hingeJoints != null && pointModel.hingeJoints.Count > 0) {
				// Add hingejoint between them
				if (point.isFoundation) {
					foreach (ConnectionPointModel.HingeJointModel hingeModel in pointModel.hingeJoints) {

						ConstructionPiece piece = pieces [hingeModel.connectedBodyId] as ConstructionPiece;
		
						// Attatch piece to foundation
						HingeJoint2D joint = point.gameObject.AddComponent <HingeJoint2D> ();
		
						joint.connectedBody = piece.GetComponent<Rigidbody2D> ();
		
						joint.anchor = new Vector3 (hingeModel.jointAnchorX, hingeModel.jointAnchorY);
						// Only when its not the start point do we need to offset the piece
						joint.connectedAnchor = new Vector3 (0, point == piece.startPoint ? piece.pieceLength * 0.5f : piece.pieceLength * -0.5f);
		
						BreakableHingeJointController jointController = point.gameObject.AddComponent <BreakableHingeJointController> ();
						jointController.controlledJoint = joint;
						// The chained assignment also sets the piece's own hingeBreakForce to 1e8,
						// so piece-to-piece joints made from this piece later inherit that force.
						jointController.breakForce = piece.hingeBreakForce = 100000000f;
						jointController.breakAngle = 360;
					}
				} else {
					// Non-foundation hinges break at 10000. Outside the BUILD and INIT modes only
					// the first saved hinge is recreated, and the pieces are chained together
					// below.
					float breakForce = 10000.0f;
					if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.BUILD || GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.INIT) {
						foreach (ConnectionPointModel.HingeJointModel hingeModel in pointModel.hingeJoints) {
							// Attatch pieces to each other
							HingeJoint2D joint = point.gameObject.AddComponent <HingeJoint2D> ();

							ConstructionPiece piece = pieces [hingeModel.connectedBodyId] as ConstructionPiece;

							joint.connectedBody = piece.GetComponent<Rigidbody2D> ();

							joint.anchor = new Vector3 (hingeModel.jointAnchorX, hingeModel.jointAnchorY);
							// Only when its not the start point do we need to offset the piece
							joint.connectedAnchor = new Vector3 (0, point == piece.startPoint ? piece.pieceLength * 0.5f : piece.pieceLength * -0.5f);
		
							BreakableHingeJointController jointController = point.gameObject.AddComponent <BreakableHingeJointController> ();
							jointController.controlledJoint = joint;
							jointController.breakForce = breakForce;
						}
					} else {
						
						HingeJoint2D joint = point.gameObject.AddComponent <HingeJoint2D> ();
						
						ConstructionPiece piece = pieces [pointModel.hingeJoints[0].connectedBodyId] as ConstructionPiece;
						
						joint.connectedBody = piece.GetComponent<Rigidbody2D> ();
						
						joint.anchor = new Vector3 (pointModel.hingeJoints[0].jointAnchorX, pointModel.hingeJoints[0].jointAnchorY);
						// Only when its not the start point do we need to offset the piece
						joint.connectedAnchor = new Vector3 (0, point == piece.startPoint ? piece.pieceLength * 0.5f : piece.pieceLength * -0.5f);
						
						BreakableHingeJointController jointController = point.gameObject.AddComponent <BreakableHingeJointController> ();
						jointController.controlledJoint = joint;
						jointController.breakForce = breakForce;
						jointController.breakAngle = 360;
					}
					
					// Tower building tower joints
					if (!point.isFoundation && pieces.Count > 1) {
						ConstructionPiece startPiece = pieces [pointModel.hingeJoints[pointModel.hingeJoints.Count - 1].connectedBodyId] as ConstructionPiece;
						foreach (string pieceId in pointModel.pieces) {
							if (startPiece.id == pieceId) {
								continue;
							}
							ConstructionPiece newPiece = pieces [pieceId] as ConstructionPiece;
							
							HingeJoint2D pieceJoint = startPiece.gameObject.AddComponent <HingeJoint2D> ();
							pieceJoint.connectedBody = newPiece.GetComponent<Rigidbody2D> ();
							
							pieceJoint.anchor = new Vector3 (0, point == startPiece.startPoint ? startPiece.pieceLength * 0.5f : startPiece.pieceLength * -0.5f);
							pieceJoint.connectedAnchor = new Vector3 (0, point == newPiece.startPoint ? newPiece.pieceLength * 0.5f : newPiece.pieceLength * -0.5f);
							// Collision is turned off between chained pieces that share an end.
							pieceJoint.enableCollision = false;
							
							BreakableHingeJointController jointController = startPiece.gameObject.AddComponent <BreakableHingeJointController> ();
							jointController.controlledJoint = pieceJoint;
							jointController.breakForce = startPiece.hingeBreakForce;
							jointController.breakAngle = startPiece.hingeBreakAngle;

							jointController.motorTorque = startPiece.hingeMotorTorque;
							// If either piece is stone, the joint is locked to a zero angle so the
							// connection stays rigid.
							if (startPiece.type == ConstructionPiece.PieceType.STONE || newPiece.type == ConstructionPiece.PieceType.STONE) {
								JointAngleLimits2D pieceJointLimits = new JointAngleLimits2D ();
								pieceJointLimits.max = 0;
								pieceJointLimits.min = 0;
								pieceJoint.limits = pieceJointLimits;
								pieceJoint.useLimits = true;
								jointController.motorTorque *= 1;
							}
							startPiece = newPiece;
						}
					}
				}
			}
			// Building joints connect to any registered DestroyablePiece by id. They get a break
			// force of 1e8, a break angle of 360 and a motor torque of 10000.
			if (pointModel.buildingJoints != null) {
				// Attatch to buildings
				foreach (ConnectionPointModel.BuildingJointModel buildingModel in pointModel.buildingJoints) {
					HingeJoint2D joint = point.gameObject.AddComponent <HingeJoint2D> ();
					joint.connectedBody = pieces [buildingModel.connectedBodyId].GetComponent<Rigidbody2D> ();
					joint.anchor = new Vector3 (buildingModel.jointAnchorX, buildingModel.jointAnchorY);
					joint.connectedAnchor = new Vector3 (buildingModel.jointConnectedAnchorX, buildingModel.jointConnectedAnchorY);
					
					BreakableBuildingJointController jointController = point.gameObject.AddComponent <BreakableBuildingJointController> ();
					jointController.controlledJoint = joint;
					jointController.breakForce = 100000000f;
					jointController.breakAngle = 360;
					jointController.motorTorque = 10000f;
				}
			}
			
			// Joint-to-joint links target another point's Rigidbody2D and break at 500.
			if (pointModel.jointToJoints != null) {
				// Reattach joint to joint joints
				foreach (ConnectionPointModel.JointToJointModel jointToJoint in pointModel.jointToJoints) {
					
					HingeJoint2D joint = point.gameObject.AddComponent <HingeJoint2D> ();
					joint.connectedBody = points [jointToJoint.connectedBodyId].GetComponent<Rigidbody2D> ();
					joint.anchor = new Vector3 (jointToJoint.jointAnchorX, jointToJoint.jointAnchorY);
					joint.connectedAnchor = new Vector3 (jointToJoint.jointConnectedAnchorX, jointToJoint.jointConnectedAnchorY);
					
					BreakableJointToJointController jointController = point.gameObject.AddComponent<BreakableJointToJointController> ();
					jointController.controlledJoint = joint;
					jointController.breakForce = 500f;
				}
			}
		}
		
		// Get ready to parse economy stuff
		if (!attacking)
		{
			Debug.Log ("Parsing generators");
			
			// Config generators
			foreach (GeneratorModel rGenerator in ecoData.generators) {
				// The saved building id must map to an object that has a ResourceGenerator, or the
				// next line throws.
				DestroyablePiece p = pieces [rGenerator.buildingId];
				ResourceGenerator generator = p.GetComponent<ResourceGenerator> ();
				generator.gatheredTimestamp = rGenerator.gatherTimestamp;
			}
		}
		
		// Config troop housing stuff
		Debug.Log ("Parsing troops");
		if (!attacking)
		{
			foreach (TroopHousingModel rHousing in ecoData.troopHousings) {
				DestroyablePiece p = pieces [rHousing.buildingId];
				TroopHousing housing = p.GetComponent<TroopHousing> ();
				// Each saved record adds one troop, mirroring the one-record-per-troop layout
				// written by SerializeEconomy.
				housing.housedTroops.Add (rHousing.type);
			} 
		}
		if (!attacking)
		{
			foreach (TroopTrainingModel rTraining in ecoData.troopTrainings) {
				DestroyablePiece p = pieces [rTraining.buildingId];
				TroopTrainer trainer = p.GetComponent<TroopTrainer> ();
				trainer.trainingStarted = rTraining.trainingStarted;
				// trainingStarted is set before SetupTraining receives the queued troops.
				trainer.SetupTraining (rTraining.queuedTroops);
			}
		} 

		// Connect "roofs" to one another. That is Connectionponts with no pieces will attempt to connect to other connectionpoints
		foreach (KeyValuePair<string, ConnectionPoint> primaryPair in points) {
			ConnectionPoint primaryPoint = primaryPair.Value;
	
			if (primaryPoint.pieces.Count ((ConstructionPiece piece) => piece != null) <= 0 && primaryPoint.secondaryPoints.Count((ConnectionPoint point) => point != null) <= 0) { // max 1 connectionpoint per connectionpoint
				ConnectionPoint preferredPoint = null;
				foreach (KeyValuePair<string, ConnectionPoint> secondaryPair in points) {
					ConnectionPoint secondaryPoint = secondaryPair.Value;
					if(primaryPoint != secondaryPoint) {
						Vector3 primaryPos = primaryPoint.transform.position;
						primaryPos.z = 0;
						Vector3 secondaryPos = secondaryPoint.transform.position;
						secondaryPos.z =0;
						if ((Vector3.Distance (primaryPos, secondaryPos) < 1 ) && (preferredPoint == null || (secondaryPoint.pieces.Count((ConstructionPiece piece) => piece != null) > 0))) {
							preferredPoint = secondaryPoint;
						}
					}
				}
				if (preferredPoint != null) {
					primaryPoint.primaryPoint = preferredPoint;
					// The link goes both ways. Because the target gains a secondary point, it
					// fails the guard above and is never linked itself.
					primaryPoint.primaryPoint.secondaryPoints.Add(primaryPoint);
				}
			}
		}
		
		// Roof handling is skipped in BUILD mode. Otherwise each piece may become a roof, and each
		// point is then named by the roof pieces around it.
		if(GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.BUILD) {
		foreach (DestroyablePiece piece in pieces.Values) {
			ConstructionPiece p = piece as ConstructionPiece;
			if (p != null) {
				p.CheckAndMaybeConvertToRoof();
			}
		}
		
		foreach (ConnectionPoint point in points.Values)
		{
			int pieceCount = 0;
			float minAngle = 180;
			bool isRoofAngle = false;
			foreach (ConstructionPiece piece in point.pieces)
			{
				// This is the angle between straight up and the direction from the point to the
				// piece's centre. The piece with the smallest angle decides isRoofAngle.
				float angle = Vector2.Angle(Vector2.up, piece.transform.position - point.transform.position);
				angle = Mathf.Min (angle, 360 - angle);
				if (piece.isRoof) pieceCount++;
				if (angle < minAngle)
				{
					minAngle = angle;
					isRoofAngle = piece.isRoof;
				}
			}
			// Exactly one roof piece, with the most upward piece being a roof, marks the end of a
			// roof line.
			if (pieceCount == 1 && isRoofAngle)
			{
				point.name = "RoofEnding";
			}
			// Two or more roof pieces, whose most upward one still lies more than 90.5 degrees
			// from vertical, mean every piece hangs below the point, so it is an apex. For
			// example, roof pieces at 120 and 130 degrees give minAngle 120, and the point is
			// marked RoofTop.
			if (pieceCount >= 2 && isRoofAngle && minAngle > 90.5f)
			{
				point.name = "RoofTop";
				point.SetAsRoofTop();
			}
						
		}
		
		   }
		// Rooms are solved only after all joints and roof markings exist. Listeners are told that
		// the castle has loaded after that.
		RoomSolver.SolveRooms (GetSingleton ().backdropMaterial, GetSingleton().buildingBackdropMaterial);
		
		BroadcastToAllGameObjectsWithInterface<ICastleLoadedHandler>(delegate(ICastleLoadedHandler x, bool y) {  
			x.OnCastleLoaded();
		});
	}
	
	
	/// <summary>
	/// Maps a building type to its prefab. Unmapped types throw, and the result is null only if the
	/// matching template field is unassigned.
	/// </summary>
	private GameObject GetRoomPrefab (BuildingPiece.BuildingType type)
	{
		switch(type) {
			case BuildingPiece.BuildingType.THRONE_ROOM:
				return throneRoomTemplate;
			case BuildingPiece.BuildingType.ALCHEMIST:
				return alchemistTemplate;
			case BuildingPiece.BuildingType.ARMORY:
				return armoryTemplate;
			case BuildingPiece.BuildingType.SLEEPING_QUARTERS:
				return sleepingQuartersTemplate;
			case BuildingPiece.BuildingType.MAGE_ROOM:
				return mageRoomTemplate;
			case BuildingPiece.BuildingType.GOLD_GENERATOR:
				return goldGeneratorTemplate;
			case BuildingPiece.BuildingType.GOLD_STORAGE:
				return goldStorageTemplate;
			case BuildingPiece.BuildingType.MANA_GENERATOR:
				return manaGeneratorTemplate;
			case BuildingPiece.BuildingType.MANA_STORAGE:
				return manaStorageTemplate;
			case BuildingPiece.BuildingType.ARCHERS_TOWER:
				return archersTowerTemplate;
			case BuildingPiece.BuildingType.FIRE_DEF:
				return fireDefTemplate;
			case BuildingPiece.BuildingType.ICE_DEF:
				return iceDefTemplate;
			case BuildingPiece.BuildingType.LIGHTNING_DEF:
				return lightningDefTemplate;
			case BuildingPiece.BuildingType.BUILDER:
				return builderTemplate;
			case BuildingPiece.BuildingType.WORKSHOP:
				return workshopTemplate;
			case BuildingPiece.BuildingType.NEST:
				return nestTemplate;
			default:
				throw new UnityException("Type not yet implemented");
		}
	}
		
    #endregion  
		 
	private void UpdateBuildingCounts()
	{
		foreach (BuildingPiece.BuildingType type in Enum.GetValues(typeof(BuildingPiece.BuildingType))) {
			KeyValuePair<int, int> countAndLimit = GetBuildingCountAndLimit(type);
		}
	}
	
	/// <summary>
	/// Builder availability is checked before the count limit, and builder buildings are exempt
	/// from it. The build cost is read here but charged only in OnBuildingPlacedSuccessfully. With
	/// two gold storages and a limit of 2, the result is TooMany.
	/// </summary>
	public BuildAttemptResult CanIBuild(BuildingPiece.BuildingType type)
	{
		if (IS_EDITOR) return BuildAttemptResult.Success;

		if (type != BuildingPiece.BuildingType.BUILDER)
			if (Builder.HasBuilderFree () == false) return BuildAttemptResult.NoBuilders;
		
		KeyValuePair<int, int> countAndLimit = GetBuildingCountAndLimit (type);
		Configurations.BuildingConfiguration buildingConfig = Configurations.GetSingleton().GetBuildingConfigurations(type, 1);
		int cost = buildingConfig.buildingCost;
		ResourceManager.ResourceType resourceType = buildingConfig.costResource;
		if (countAndLimit.Key >= countAndLimit.Value) {
			return BuildAttemptResult.TooMany;
		}
		return BuildAttemptResult.Success;
	}
	
	/// <summary>
	/// Builds a building.
	/// </summary>
	/// <returns><c>Success</c> if the building was placed, otherwise the reason it cannot be built.</returns>
	/// <param name="type">Type of building.</param>
	/// <param name="pos">Position.</param>
	public BuildAttemptResult BuildBuilding (BuildingPiece.BuildingType type, Vector3 pos, out BuildingPiece newPiece)
	{
		// The prefab lookup runs before the checks, so an unmapped type throws even when the build
		// would be refused.
		GameObject origin = GetRoomPrefab(type);
		KeyValuePair<int, int> countAndLimit = GetBuildingCountAndLimit (type);
        
        // newPiece stays null on every refused attempt.
        newPiece = null;
        
        // Unless in the editor, make sure the building can be built
        if(!IS_EDITOR) {
			var builtResult = CanIBuild (type);
			if (builtResult != BuildAttemptResult.Success) {
				return builtResult;
			}
		}
		
        // Instantiate the building onto the world space
		var go = Instantiate (origin) as GameObject;
		go.transform.parent = singleton.transform;
		// z is zeroed before the position is set, and the same position is sent to the build
		// listeners.
		pos.z = 0;
		go.transform.position = pos;
		// The building is created under construction and starts in move mode. No resources are
		// taken yet.
		go.GetComponent<BuildingPiece>().StartConstruction ();
		go.GetComponent<MovableObject>().StartWithMove ();
		newPiece = go.GetComponent<BuildingPiece>();

		BroadcastToAllGameObjectsWithInterface<IBuildRoomHandler>(delegate(IBuildRoomHandler x, bool y) {  
			x.OnRoomBuilt(type, pos);
		}); 
		
		LoggingHelper.Logger.Log ("build_room", new Dictionary<string, object> { {"room", type} } );

        return BuildAttemptResult.Success;
    }

	/// <summary>
	/// Charges the level-1 build cost of the placed building. The result comes back asynchronously
	/// to BuildingBuilt.
	/// </summary>
	public void OnBuildingPlacedSuccessfully (BuildingPiece piece)
	{
		Configurations.BuildingConfiguration buildingConfig = Configurations.GetSingleton ().GetBuildingConfigurations (piece.type, 1);
		ResourceManager.GetSingleton().AsyncTryConsumeResource(buildingConfig.costResource, buildingConfig.buildingCost, delegate(bool successful) {
			BuildingBuilt(successful, piece);
		});
	}

	/// <summary>
	/// If the charge succeeds, a completion sound plays. If it fails, the building is destroyed and
	/// listeners are told to return to the room list.
	/// </summary>
	void BuildingBuilt (bool successful, BuildingPiece piece)
	{
		if (successful) {
			PlayWorldSoundEvent("room.build_complete", piece.transform.position, 1.0f);
		} else {
			DestroyImmediate(piece.gameObject);
			BroadcastToAllGameObjectsWithInterface<IBuildShowRoomsHandler>(delegate(IBuildShowRoomsHandler x, bool y) {  
				x.OnReturnRooms();
			});
		}
	}
	
	/// <summary>
	/// Key is the number of BuildingPiece objects of this type in the scene, including ones still
	/// being placed. Value is the sum of the allowed amounts from every ConstructionEnabler. With
	/// no enablers the limit is 0, and CanIBuild reports TooMany.
	/// </summary>
	public KeyValuePair<int, int> GetBuildingCountAndLimit(BuildingPiece.BuildingType type)
	{
		
		// Get building amounts
		int count = 0;
		foreach (BuildingPiece piece in FindObjectsOfType<BuildingPiece>()) {
			if (piece.type == type)
				count++;
		}
		
		// Get allowed amounts
		int allowedCount = 0;
		foreach (ConstructionEnabler enabler in FindObjectsOfType<ConstructionEnabler>()) {
			allowedCount += enabler.GetAllowedAmount(type);
		}
		
		return new KeyValuePair<int, int>(count, allowedCount);
	}
	
	/// <summary>
	/// Takes the highest allowed level from all enablers, not their sum. It returns 0 when there
	/// are none.
	/// </summary>
	public int GetBuildingLevelLimit(BuildingPiece.BuildingType type)
	{
		int limit = 0;
		// Get level caps
		foreach (ConstructionEnabler enabler in FindObjectsOfType<ConstructionEnabler>()) {
			limit = Mathf.Max (limit, enabler.GetAllowedLevel(type));
		}
		return limit;
	}
	
	#region placer to potential tutorial task handler fwd function calls
	/// <summary>
	/// On Welcome the castle is moved to y = 10000 and marked as hidden.
	/// </summary>
	public void	OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState) {
		if (newState == TutorialManager.TutorialState.Welcome) {
			transform.position = new Vector3(0,10000,0);
			castleHiddenForTutorial = true;
		}
	}

	public void	OnDisplayTutorialDialog(TutorialDialogController.TutorialCharacter character, string dialogKey, bool blockInteraction, bool requireTaskCompletionToContinue, bool keepBlocking, bool displayOnTopLeft, bool displayOnBottomRight) {
	}
	
	/// <summary>
	/// The castle is moved to the fixed position (0, 0.5, 0). The flag is never cleared, so every
	/// later dialog hide sets this position again.
	/// </summary>
	public void	OnHideTutorialDialog() {
		if (castleHiddenForTutorial) {
			transform.position = new Vector3(0,.5f,0);
		}
	}
	#endregion
}
