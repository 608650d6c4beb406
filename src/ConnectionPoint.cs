/*
 * Each instance is a joint node in a 2D construction game. Dragging from a point draws a wood or
 * stone piece: Update stretches it toward the grid-snapped pointer while select is true, and mouse
 * up runs EndTouch. EndTouch either cancels through CancelTouch, or ends on an existing point
 * within 0.5 units or a new one and hinges the piece to both ends. A point with a primaryPoint
 * forwards its input to that primary, so every drag starts from the primary. Non-kinematic points
 * destroy themselves once they lose their pieces or joints, unlinking the primary and secondary
 * points first.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConnectionPoint: InputObject, ITutorialSetAllowedConnectionHandler
{
	/// <summary>
	/// Pieces attached at this point. EndTouch adds each new piece to both of its end points, and
	/// RemovePieceConnection takes it out again; an empty list makes CheckFoundationAndShouldDie
	/// destroy a non-kinematic point.
	/// </summary>
	public List<ConstructionPiece> pieces = new List<ConstructionPiece>();
	/// <summary>
	/// True from StartTouch until EndTouch places the piece or CancelTouch runs; while it is set,
	/// Update keeps dragging createdPiece.
	/// </summary>
	private bool select = false;
	public List<ConstructionPieceBase> innerBuildingPieces = new List<ConstructionPieceBase>();
	public bool isPartOfBuilding;
	public bool isRoofTop;
	
	private GameObject createdPiece;
	private ConstructionPiece constructionPiece;
	/// <summary>
	/// Template chosen in StartTouch; ContinueTouch scales the created piece's mass from this
	/// template's mass.
	/// </summary>
	private GameObject usedTemplate;
	private Vector3 touchStartPos;
	public Material lineMaterial;
	public bool isFoundation;

    public GameObject foundation;
    public GameObject original;
	public GameObject buildingGfx;
    public GameObject roofTop;
	public string id;
	/// <summary>
	/// Drags are clamped to Floor(maxLength) = 8 units, while an existing target point is rejected
	/// only beyond 8.98 units.
	/// </summary>
	private  float maxLength = 8.98f;

	/// <summary>
	/// A point with a primary forwards mouse down, up and double click to it, and DestroyPoint
	/// unlinks both directions of this relation.
	/// </summary>
	public ConnectionPoint primaryPoint = null;
	public List<ConnectionPoint> secondaryPoints = new List<ConnectionPoint>();
	/// <summary>
	/// When set, a drag only starts within 0.1 units of the From position and only completes within
	/// 0.1 units of the To position.
	/// </summary>
	private Vector2? tutorialAllowedConnectionFrom;
	private Vector2? tutorialAllowedConnectionTo;
    /// <summary>
    /// All graphics start hidden. In build mode only buildingGfx is shown; otherwise original is
    /// shown for non-rooftop points that have hinge controllers or are kinematic with joints. An
    /// empty id gets a fresh GUID.
    /// </summary>
    void Start()
    {
        foundation.SetActive(false);
        original.SetActive(false);
	    if (buildingGfx)
	        buildingGfx.SetActive(false);

		if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.BUILD)
		{
		    if (buildingGfx)
		        buildingGfx.SetActive(true);
		}
	    else
	    {
	        isPartOfBuilding = GetComponents<BreakableBuildingJointController>().Length > 0;
            if (GetComponents<BreakableHingeJointController>().Length > 0 || (GetComponent<Rigidbody2D>().isKinematic && GetComponents<Joint2D>().Length > 0)) //building pieces or joints
            {
                if(!isRoofTop)
                    original.SetActive(true);
            }
	    }
	    if (id.Length == 0)
	        id = System.Guid.NewGuid().ToString();

	    roofTop.SetActive(isRoofTop);
    }
	
	void Update()
	{
		if(select)
		{
		    // A second touch cancels the drag instead of stretching the piece.
		    if (Input.touchCount > 1)
		    {
		        CancelTouch();
		        return;
		    }
            Vector3 mousePos = Helper.RoundPositionToGrid(Helper.MousePosOnGrid(), new Vector2());
            ContinueTouch(mousePos);
		}
	}
    /// <summary>
    /// Destroys this point's joints to the piece's body and drops the piece from the list. It then
    /// re-checks survival with pieceDying set to true.
    /// </summary>
    public void RemovePieceConnection(DestroyablePiece piece)
	{
		RemoveJointsForThis(piece.GetComponent<Rigidbody2D>());
		var constructionPiece = piece as ConstructionPiece;
        if (constructionPiece != null)
		{
			pieces.Remove(constructionPiece);
		}

		CheckFoundationAndShouldDie(true);
	}
	
	protected void RemoveJointsForThis(Rigidbody2D rigid)
	{
		foreach (BreakableJointController joint in GetComponents<BreakableJointController>())
		{
            if(joint.GetJoint().connectedBody == rigid)
			{
				joint.DestroyThis();
			}
		}
	}		
	
	/// <summary>
	/// Decides whether a non-kinematic point should be destroyed. With pieceDying true the point
	/// needs at least two joint controllers, otherwise at least one, and in both cases at least one
	/// piece. Example: pieceDying true with one remaining joint gives jointCondition false, so the
	/// point is destroyed.
	/// </summary>
	public void CheckFoundationAndShouldDie(bool pieceDying)
	{
        int numJoints = GetComponents<BreakableJointController>().Length;
        bool jointCondition = pieceDying ? numJoints > 1 : numJoints != 0;
        bool piecesCondition = pieces.Count > 0;
        bool shouldDie = !jointCondition || !piecesCondition;

        if (shouldDie && !GetComponent<Rigidbody2D>().isKinematic)
        {
            DestroyPoint();
        }
    }

    /// <summary>
    /// Reports the position to the validator. The primary loses its joints to this body and its
    /// reference to this point, and each secondary loses its joints to this body and its primary
    /// link before the object is destroyed.
    /// </summary>
    public void DestroyPoint()
    {
        ConstructionValidator.MaybeReportInvalid(transform);

        if (primaryPoint != null)
        {
            primaryPoint.RemoveJointsForThis(GetComponent<Rigidbody2D>());
            primaryPoint.secondaryPoints.Remove(this);
        }

        foreach (var secondaryPoint in secondaryPoints)
        {
            secondaryPoint.RemoveJointsForThis(GetComponent<Rigidbody2D>());
            secondaryPoint.primaryPoint = null;
        }
        
        Destroy(gameObject);
    }

    protected override void DoOnMouseDown()
	{            
		// Drags are only possible while connection points are shown.
		if(!TogglePhysics.GetSingleton().showConnectionPoints)
			return;
            
        var mousePos = Helper.RoundPositionToGrid(Helper.MousePosOnGrid(), new Vector2());
        if (Input.touchCount < 2)
        {
            mousePos.z = transform.position.z; 
            if (primaryPoint != null)
            {
                primaryPoint.DoOnMouseDown();
            }
            else
            {
                // The piece starts at the point's own position, not at the pointer, so it always
                // begins exactly on the joint.
                StartTouch(transform.position);
            }
        }
	}
		
	protected override void DoOnMouseUp()
	{
        if (primaryPoint != null)
        {
            primaryPoint.DoOnMouseUp();
        }
        else
        {
            // Mouse up only completes a drag that StartTouch actually began.
            if (select)
            {
                Vector3 mousePos = Helper.RoundPositionToGrid(Helper.MousePosOnGrid(), new Vector2());
                EndTouch(mousePos);
            }
        }
    }
	
	/// <summary>
	/// Creates the in-progress piece under the "Construction" object at the start position, typed
	/// and initialised for the currently selected piece type.
	/// </summary>
	private void StartTouch(Vector3 clickPoint)
	{
	    // In tutorial mode, only the allowed start point may begin a drag.
	    if (tutorialAllowedConnectionFrom.HasValue && Vector2.Distance(tutorialAllowedConnectionFrom.Value, transform.position) > 0.1f)
	        return;
		touchStartPos = clickPoint;

		select = true;
		switch(ConstructionSingleton.GetSingleton().selectedPieceType)
		{
		case ConstructionPiece.PieceType.WOOD:
			usedTemplate = ConstructionSingleton.GetSingleton().woodPieceTemplate;
			break;
		case ConstructionPiece.PieceType.STONE:
			usedTemplate = ConstructionSingleton.GetSingleton().stonePieceTemplate;
			break;
		default:
			throw new UnityException("Piece type not implemented yet");
		}
		
		createdPiece = Instantiate(usedTemplate);
		createdPiece.transform.parent = GameObject.Find("Construction").transform;
		createdPiece.transform.position = touchStartPos;
		constructionPiece = createdPiece.GetComponent<ConstructionPiece>();
		createdPiece.GetComponent<ConstructionPiece>().type = ConstructionSingleton.GetSingleton().selectedPieceType;
		createdPiece.GetComponent<ConstructionPiece>().Init();
	}
	
	/// <summary>
	/// Places, sizes and rotates the dragged piece between touchStartPos and clickPoint and shows
	/// the wall range. Example of the clamp: start (0,0), pointer (12,0) gives distance 12 &gt;
	/// 8.98, so the end becomes (0,0) + (12,0)·8/12 = (8,0), then grid-rounded.
	/// </summary>
	private void ContinueTouch(Vector3 clickPoint)
	{
		// Vertical-only pieces ignore horizontal pointer movement.
		if(createdPiece.GetComponent<ConstructionPiece>().onlyVertical)
		{
			clickPoint.x = touchStartPos.x;
		}
		
		Vector3 diff = clickPoint - touchStartPos;
		diff.z = 0;
		float distance = Mathf.Sqrt(diff.y*diff.y + diff.x*diff.x);
		
		if (distance > maxLength)
		{
			clickPoint = touchStartPos + diff * (Mathf.Floor(maxLength) / distance);
			
			//round it a bit
			clickPoint = Helper.RoundPositionToGrid(clickPoint, new Vector2());
			
		}

        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IWallRangeHandler>((x, y) => x.OnShowWallRange(transform.position, clickPoint, ConstructionSingleton.GetSingleton().selectedPieceType ));
      
        // The difference is recomputed because clamping may have moved clickPoint.
        diff = clickPoint - touchStartPos;
		distance = Mathf.Sqrt(diff.y*diff.y + diff.x*diff.x);
		constructionPiece.SetLength(distance);
		// The piece sits at the midpoint, its length spans the full distance, and +90° turns its
		// local y axis along the drag. The hinge anchors at ±pieceLength/2 on y rely on this
		// orientation.
		createdPiece.transform.position = touchStartPos + diff/2;
		float rot_z = Mathf.Atan2(diff.y, diff.x) * 180 / Mathf.PI;
		constructionPiece.SetRotation(rot_z+90);

	    // Mass grows linearly with length: a template mass of 1 and a length of 3 give 12. At zero
	    // length the previous mass is kept.
	    if (distance > 0)
	    {
	        createdPiece.GetComponent<Rigidbody2D>().mass = usedTemplate.GetComponent<Rigidbody2D>().mass*distance*4;
	    }
	  

        Debug.DrawRay(touchStartPos, diff, Color.red);
	}

	/// <summary>
	/// Gathers the building joint controllers of a point, its primary and its non-null secondaries.
	/// EndTouch compares their connected bodies.
	/// </summary>
	static List<BreakableBuildingJointController> GetAllConnectedBuildingJoints(ConnectionPoint point)
	{
		var joints = new List<BreakableBuildingJointController>();
		joints.Add(point.GetComponent<BreakableBuildingJointController>());
		if (point.primaryPoint != null)
		{
			joints.Add(point.primaryPoint.GetComponent<BreakableBuildingJointController>());
		}
		foreach (var secondary in point.secondaryPoints)
		{
			if (secondary == null)
				continue;
			var joint = secondary.GetComponent<BreakableBuildingJointController>();
			if (joint != null)
			{
				joints.Add(joint);
			}
		}
		joints.Remove(null);
		
		return joints;
	}

	/// <summary>
	/// Validates the drag end against many rules, cancelling on the first failure. If all pass, it
	/// charges the inventory and links the piece to both points with breakable hinges.
	/// </summary>
	private void EndTouch(Vector3 clickPoint)
	{
	    if (tutorialAllowedConnectionTo.HasValue && Vector2.Distance(clickPoint, tutorialAllowedConnectionTo.Value) > 0.1f)
	    {
	        CancelTouch();
	        return;
	    }

        if (createdPiece.GetComponent<ConstructionPiece>().onlyVertical)
		{
			clickPoint.x = touchStartPos.x;
		}
		
		
		// Unaffordable pieces and ends below y = -4.5 are rejected.
		if (!ConstructionInventory.GetSingleton().CanBuild(createdPiece.GetComponent<ConstructionPiece>().type) ||clickPoint.y < -4.5f)
		{
			CancelTouch();
			return;
		}

		Vector3 diff = clickPoint - touchStartPos;
		float distance = Mathf.Sqrt(diff.y*diff.y + diff.x*diff.x);
		
		if (distance > maxLength)
		{
			clickPoint = touchStartPos + diff * (Mathf.Floor(maxLength) / distance);

			//round it a bit
			clickPoint = Helper.RoundPositionToGrid(clickPoint, new Vector2());
		}
		
		GameObject newConnectPoint = null;
		// The end snaps to any other point within 0.5 units, redirected to that point's primary if
		// it has one.
		foreach(var connectionPoint in FindObjectsOfType<ConnectionPoint>())
		{
			if (connectionPoint.GetInstanceID()!=GetInstanceID() && Vector3.Distance(clickPoint, connectionPoint.transform.position) < 0.5f)
			{
				newConnectPoint = connectionPoint.primaryPoint != null ?  connectionPoint.primaryPoint.gameObject : connectionPoint.gameObject;
				break;
			}
		}
		
		if (newConnectPoint != null)
		{
			// Both ends hinged to the same building body would connect that body to itself, so the
			// drag is refused.
			var craftingJoints = GetAllConnectedBuildingJoints(this);
			var innerBuildingjoints = GetAllConnectedBuildingJoints(newConnectPoint.GetComponent<ConnectionPoint>());
			foreach (var inner in craftingJoints)
			{
				foreach (var building in innerBuildingjoints)
				{
					if (inner.controlledJoint.connectedBody == building.controlledJoint.connectedBody)
					{
						CancelTouch(newConnectPoint);
						return;
					}
				}
			}

		}
		
		// The minimum length is 1.9 units, measured to the snapped point if one exists, else to
		// the click.
		if (newConnectPoint != null && Vector3.Distance(transform.position, newConnectPoint.transform.position) < 1.9f
		|| newConnectPoint == null && Vector3.Distance(transform.position, clickPoint) < 1.9f)
		{
			CancelTouch(newConnectPoint);
			return;
		}
		
		// A fresh endpoint is made non-kinematic so physics moves it and
		// CheckFoundationAndShouldDie can remove it.
		if (newConnectPoint == null) //build new endpoint
		{
			newConnectPoint = Instantiate(ConstructionSingleton.GetSingleton().connectionPointTemplate);
			newConnectPoint.transform.parent = GameObject.Find("Construction").transform;
			newConnectPoint.transform.position = clickPoint;
			newConnectPoint.GetComponent<Rigidbody2D>().isKinematic = false;
		}
		else if (Vector3.Distance(newConnectPoint.transform.position, transform.position) > maxLength) 
		{
			CancelTouch(newConnectPoint);
			return;
		}
		
		// Both ends at ground height (y ≈ -4) are refused.
		if (Helper.IsClose(newConnectPoint.transform.position.y, -4f))
		{
			if (Helper.IsClose(transform.position.y, -4f))
			{
				CancelTouch(newConnectPoint);
				return;
			}
		}
		// A line crossing an existing piece is refused. A line duplicating an existing piece in
		// either direction upgrades that piece if its type matches and the inventory allows it,
		// and never builds a second piece.
		foreach(var cp in FindObjectsOfType<ConstructionPiece>())
		{
			if (cp.gameObject != createdPiece && cp.startPoint != null && cp.endPoint != null)
			{
				if (Helper.DoLinesIntersect(transform.position, newConnectPoint.transform.position, cp.startPoint.transform.position, cp.endPoint.transform.position))
				{
					CancelTouch(newConnectPoint);
					return;
				}
				else if ((cp.startPoint.transform.position == transform.position && cp.endPoint.transform.position == newConnectPoint.transform.position 
				 || (cp.endPoint.transform.position == transform.position && cp.startPoint.transform.position == newConnectPoint.transform.position))) {
					if(cp.type == createdPiece.GetComponent<ConstructionPiece>().type && ConstructionInventory.GetSingleton().CanUpgrade(cp)) {
						ConstructionInventory.GetSingleton().Upgrade(cp);
					}
					CancelTouch(newConnectPoint);
					return;
				
				}
			}
		
		}
		// A radius-0.2 circle swept along the new line must not hit the Rooms layer.
		int layerMask = 1 << LayerMask.NameToLayer("Rooms");
		if(Physics2D.CircleCast(transform.position, 0.2f, newConnectPoint.transform.position - transform.position, Vector3.Distance(transform.position, newConnectPoint.transform.position), layerMask))
		{
			CancelTouch(newConnectPoint);
			return;
		}
		
		// Rejects the line if another point lies on it: a point is on a segment when the sum of
		// its distances to both ends matches the segment's length within 0.1. Example: ends (0,0)
		// and (4,0) with point (2,0) give 2 + 2 - 4 = 0. Pairs linked through primaryPoint are
		// skipped.
		foreach(var otherCp in FindObjectsOfType<ConnectionPoint>()) {
			var thisCp = this;
			var newCp = newConnectPoint.GetComponent<ConnectionPoint>();
            if(otherCp.primaryPoint == newCp || newCp.primaryPoint == otherCp || thisCp.primaryPoint == otherCp || otherCp.primaryPoint == thisCp)
                continue;

			if(otherCp != thisCp && otherCp != newCp) {
				bool isonline = Mathf.Abs(Vector3.Distance(thisCp.transform.position, otherCp.transform.position) + Vector3.Distance(newCp.transform.position, otherCp.transform.position) - Vector3.Distance(thisCp.transform.position,newCp.transform.position)) < 0.1f;
				if(isonline) {
					CancelTouch(newConnectPoint);
					return;
				}
			}
		}
		
		// The same on-line test applied the other way: the new endpoint must not lie on any
		// existing piece.
		foreach(var cp in FindObjectsOfType<ConstructionPiece>()) {
			
			if(cp == createdPiece.GetComponent<ConstructionPiece>())
				continue;
			var otherStart = cp.startPoint;
			var otherEnd = cp.endPoint;
			if (otherStart == null || otherEnd == null)
			    continue;
			var newCp = newConnectPoint.GetComponent<ConnectionPoint>();
			

			if(otherStart != newCp && otherEnd != newCp) {
				bool isonline = Mathf.Abs(Vector3.Distance(otherStart.transform.position, newCp.transform.position) + Vector3.Distance(otherEnd.transform.position, newCp.transform.position) - Vector3.Distance(otherStart.transform.position, otherEnd.transform.position)) < 0.1f;
				if(isonline) {
					CancelTouch(newConnectPoint);
					return;
				}
			}
		}

		// Despite their names, buildingMinX/MinY accumulate the largest coordinates of the
		// building's points and buildingMaxX/MaxY the smallest, each shifted by 0.01 per point.
		foreach (var building in FindObjectsOfType<BuildingPiece>())
		{
			float buildingMinX = float.NegativeInfinity;
			float buildingMaxX = float.PositiveInfinity;
			float buildingMinY = float.NegativeInfinity;
			float buildingMaxY = float.PositiveInfinity;

			foreach (var point in building.points)
			{
				if (point == null)
					continue;

				buildingMinX = Mathf.Max(buildingMinX, point.transform.position.x) - 0.01f;
				buildingMaxX = Mathf.Min(buildingMaxX, point.transform.position.x) + 0.01f;
				buildingMinY = Mathf.Max(buildingMinY, point.transform.position.y) - 0.01f;
				buildingMaxY = Mathf.Min(buildingMaxY, point.transform.position.y) + 0.01f;
			}

			var connectPoint1 = transform.position;
			var connectPoint2 = newConnectPoint.transform.position;

			// Given that naming, this test is true when the endpoint lies strictly inside the
			// building's box.
			if (connectPoint2.x > buildingMaxX && connectPoint2.x < buildingMinX && connectPoint2.y > buildingMaxY &&
			    connectPoint2.y < buildingMinY)
			{
				CancelTouch(newConnectPoint);
				return;
			}

			// These two corners form the edge at the box's smallest y across its x range. A line
			// crossing that edge is refused.
			var boundaryTopRight = new Vector3(buildingMaxX, buildingMaxY);
			var boundaryBottomRight = new Vector3(buildingMinX, buildingMaxY);

			var doesClickLineIntersect = Helper.DoLinesIntersect(boundaryBottomRight, boundaryTopRight, connectPoint1,
			                                                     connectPoint2);
			if (doesClickLineIntersect)
			{
				CancelTouch(newConnectPoint);
				return;
			}

		}
		

		// Re-runs the geometry against the real endpoint, which may differ from the pointer after
		// snapping.
		ContinueTouch(newConnectPoint.transform.position);
		
		ConstructionInventory.GetSingleton().Build(createdPiece.GetComponent<ConstructionPiece>());

		// The piece is registered on both ends so removal and survival checks see it, then rooms
		// are re-solved with the new wall.
		if(constructionPiece != null)
		{
			constructionPiece.startPoint = this;
            constructionPiece.endPoint = newConnectPoint.GetComponent<ConnectionPoint>();
			pieces.Add(constructionPiece);
            constructionPiece.endPoint.pieces.Add(constructionPiece);
            RoomSolver.SolveRooms(ConstructionSingleton.GetSingleton().backdropMaterial, ConstructionSingleton.GetSingleton().buildingBackdropMaterial);

        }
		
		// The start hinge attaches at +half length and the end hinge at -half length, matching the
		// +90° rotation from ContinueTouch. Each hinge is wrapped in a breakable controller using
		// the piece's break force, break angle and motor torque.
		HingeJoint2D newHingeBegin = this.gameObject.AddComponent<HingeJoint2D>();
		newHingeBegin.connectedBody = createdPiece.GetComponent<Rigidbody2D>();
		newHingeBegin.connectedAnchor = new Vector3(0,constructionPiece.pieceLength*0.5f);

		BreakableHingeJointController breakableJointBegin = this.gameObject.AddComponent<BreakableHingeJointController>();
		breakableJointBegin.controlledJoint = newHingeBegin;
		breakableJointBegin.breakForce = constructionPiece.hingeBreakForce;
		breakableJointBegin.breakAngle = constructionPiece.hingeBreakAngle;
		breakableJointBegin.motorTorque = constructionPiece.hingeMotorTorque;
		
		HingeJoint2D newHingeEnd = newConnectPoint.AddComponent<HingeJoint2D>();
		newHingeEnd.connectedBody = createdPiece.GetComponent<Rigidbody2D>();
		newHingeEnd.connectedAnchor = new Vector3(0,constructionPiece.pieceLength*-0.5f);

		BreakableHingeJointController breakableJointEnd = newConnectPoint.AddComponent<BreakableHingeJointController>();
		breakableJointEnd.controlledJoint = newHingeEnd;
		breakableJointEnd.breakForce = constructionPiece.hingeBreakForce;
		breakableJointEnd.breakAngle = constructionPiece.hingeBreakAngle;
		breakableJointEnd.motorTorque = constructionPiece.hingeMotorTorque;
		
		// Captured before the field is cleared because the broadcast lambda reads it afterwards.
		var placedPiece = constructionPiece;
		createdPiece = null;
		constructionPiece = null;
		select = false;

        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IWallRangeHandler>((x, y) => x.OnHideWallRange());
        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IPiecePlacedHandler>((x, y) => x.OnPiecePlaced(placedPiece));

        if (tutorialAllowedConnectionFrom.HasValue)
        {
            GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<ITutorialWallDrawnHandler>((x, y) => x.OnTutorialWallDrawn());
        }
    }
	
	
	/// <summary>
	/// Destroys the drag piece and resets drag state. A given target point is re-checked with
	/// pieceDying false, so a freshly created endpoint without joints removes itself.
	/// </summary>
	private void CancelTouch(GameObject newConnectPoint = null)
	{
		Destroy(createdPiece);
		createdPiece = null;
		constructionPiece = null;
		select = false;
		
		if(newConnectPoint != null) {
			newConnectPoint.GetComponent<ConnectionPoint>().CheckFoundationAndShouldDie(false);
		}

        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IWallRangeHandler>((x, y) => x.OnHideWallRange());
    }
    /// <summary>
    /// Outside build mode, or on building points, it only cancels the drag. Within 0.3 units of the
    /// centre it deletes all attached pieces, and the point too unless it is a foundation.
    /// Otherwise it deletes the attached piece under the pointer on the Pieces layer.
    /// </summary>
    protected override void DoOnDoubleClick()
    {
        if (primaryPoint != null)
        {
            primaryPoint.DoOnDoubleClick();
        }
        else
        {

            CancelTouch();
            if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.BUILD || isPartOfBuilding)
                return;

            var mousePos = Helper.MousePosOnGrid();
            mousePos.z = 0;
            var centerPos = transform.position;
            centerPos.z = 0;

            if (Vector3.Distance(mousePos, centerPos) < 0.3f)
            {
                if (!isFoundation)
                    Destroy(gameObject);

                foreach (var t in pieces.ToArray()) //if pieces can be destroyed without destroying the points it crashes with iterator issues.
                {
                    t.DoDeletePiece();
                }
            }
            else
            {
                int layerMask = 1 << LayerMask.NameToLayer("Pieces");
                foreach (var collider in Physics2D.OverlapPointAll(mousePos, layerMask))
                {
                    foreach (var piece in pieces)
                    {
                        if (collider.gameObject == piece.gameObject)
                        {
                            piece.DoDeletePiece();
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switches the visuals to the rooftop graphic, overriding the original one that Start may have
    /// shown.
    /// </summary>
    public void SetAsRoofTop()
    {
        isRoofTop = true;


        original.SetActive(false);
        roofTop.SetActive(true);
    }

    /// <summary>
    /// Restricts future drags of this point to the given start and end positions.
    /// </summary>
    public void OnTutorialSetAllowedConnection(Vector2 from, Vector2 to)
    {
        tutorialAllowedConnectionFrom = from;
        tutorialAllowedConnectionTo = to;
    }

    public void OnClearAllowedConnection()
    {
        tutorialAllowedConnectionFrom = null;
        tutorialAllowedConnectionTo = null;
    }
}
