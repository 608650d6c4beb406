/*
 * Drives the game camera. Each frame it does one of three things: flies toward a look target,
 * flies back from one, or handles pinch and scroll zoom followed by drag panning clamped to world
 * bounds. A drag starts only after the pointer passes a small viewport buffer, and the static
 * currentTouchIsDragOrPinch exposes drag or pinch state to other code. Look targets come from the
 * inspect-room and pan-to-target handlers, which save the starting pose so OnResetCameraPan can
 * return to it; an orthographic camera skips these flights. Followed objects report their
 * positions to pull the camera along, and ViewEntireCastle frames all pieces once the castle
 * loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class PinchZoom : GameViewBehaviour, ICastleLoadedHandler, UnityEngine.EventSystems.IEventSystemHandler, IInspectRoomHandler, IPanCameraToTargetHandler
{
	float perspectiveZoomSpeed = 0.1F;        // The rate of change of the field of view in perspective mode.
	float orthoZoomSpeed = 0.04f;        // The rate of change of the orthographic size in orthographic mode.
	/// <summary>
	/// Distance in viewport units, with x scaled by the aspect ratio, that a press must travel
	/// before it counts as a drag.
	/// </summary>
	float moveBuffer = 0.05f;
	
	bool touchDown, moveStarted;
	Vector3 touchStart;
	Vector2 touchStartViewport;
	int touchCountOnStart;
    Vector3 lastPos;
	/// <summary>
	/// Perspective zoom is camera z and z is negative, so maxPersp -14 is the closest position and
	/// minPersp -115 the farthest.
	/// </summary>
	float maxPersp = -14;
	float minPersp = -115;
	/// <summary>
	/// Limits for orthographic size during pinch and scroll zoom.
	/// </summary>
	float maxOrto = 21;
	float minOrto = 5;
	bool blocked;

	bool zooming;
	float zoomedSince = 0f;

	public bool following;
	Vector3 followedLastPos;
	GameObject gameObjectToFollow;

	/// <summary>
	/// True while a drag is active or within 0.1 s of the last two-finger frame; refreshed at the
	/// start of each Update.
	/// </summary>
	public static bool currentTouchIsDragOrPinch;

	static PinchZoom singleton;

	public Camera camera;

	public static PinchZoom GetSingleton(){
		
		if(!singleton){
			singleton = FindObjectOfType<PinchZoom>();
		}
		return singleton;
	}

    /// <summary>
    /// Pending world point to glide to; while set, HandleMove only glides and ignores drag input.
    /// </summary>
    Vector3? moveTarget;
    Vector3 moveTargetVel;

	void Awake()
	{
		base.Awake();
		if(camera == null){
			camera = GetComponent<Camera>();

		}
	}

	Transform lookTarget;
	Vector3 lookOffset;
	Vector3 lookVel;
	float lookTargetFov;
	float fovVel;
	GameObject lookUITarget;
	Vector3 lookCenterPos;
	Vector3 posOnLookStart;
	float fovOnLookStart;
	Quaternion rotOnLookStart;

	void Update()
	{
		currentTouchIsDragOrPinch = (moveStarted || zooming);
		// Look and return flights take over the camera completely, so zoom and pan input is
		// ignored until they finish.
		if (lookTarget != null)
		{
			HandleLookTarget();
		}
		else if (returningFromLook)
		{
			HandleReturnFromLook();
		}
		else
		{
			HandleZoom();
			HandleMove();
		}
	}
	void HandleLookTarget()
	{
		Vector3 lookUITargetPos = new Vector3(0.5f, 0.5f, 0f);
		WorldPivot building = lookTarget.GetComponentInChildren<WorldPivot>();


		float scaleMultiplier;
		if (building == null)
			scaleMultiplier = 1f;
		else
			scaleMultiplier = building.scaleMultiplier;
		float ratio = (float)Screen.width / (float)Screen.height;
		// Keeps the look offset tuned for 4:3: at 16:9 the ratio divided by 4/3 is 1.33, so the
		// offset is scaled by 0.75.
		scaleMultiplier /= ratio / (4f / 3f);

		Vector3 lookTargetPos = building == null ? lookTarget.position : building.transform.position;
		lookCenterPos = Vector3.SmoothDamp(lookCenterPos, lookTargetPos + lookOffset * scaleMultiplier, ref lookVel, 0.12f);

		transform.position = lookCenterPos;
		// Turns toward the target at up to 360 degrees per second.
		transform.rotation = Quaternion.RotateTowards(
			transform.rotation,
			Quaternion.LookRotation((lookTargetPos - transform.position).normalized),
			Time.deltaTime * 360);
		float maxDist = Vector3.Distance(transform.position, lookTargetPos);

		if (lookUITarget != null && uiCamera != null)
		{
			lookUITargetPos = uiCamera.cam.WorldToViewportPoint(lookUITarget.transform.position);
			lookUITargetPos.z = maxDist;
		}

		// Both points lie at the target's depth, so shifting the camera by their difference puts
		// the target under the UI anchor instead of at screen centre; with no anchor both points
		// match and the shift is zero.
		Vector3 offsetCenter = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, maxDist));
		Vector3 offsetTarget = camera.ViewportToWorldPoint(lookUITargetPos);

		transform.position = lookCenterPos + (offsetCenter - offsetTarget);

		camera.fieldOfView = Mathf.SmoothDamp(camera.fieldOfView, lookTargetFov, ref fovVel, 0.12f);
		
		// Once the flight settles within 0.1 units, orbiting is handed to RotateAround one time,
		// and the rotator is given a 2 second pause.
		if (!rotatorSet && Vector3.Distance(lookCenterPos, lookTargetPos + lookOffset * scaleMultiplier) < 0.1f)
		{
			RotateAround rotator = GetComponentInChildren<RotateAround>();
			if (rotator != null)
			{
				rotator.ResetPan();
				rotator.target = building == null ? lookTarget : building.transform;
				rotatorSet = true;
				rotator.Pause(2f); //pan some time before allowing user input to change camera
			}
		}
	}
	bool returningFromLook;
	Vector3 lastLookPos;
	Quaternion lastLookRot;
	void HandleReturnFromLook()
	{
		transform.position = Vector3.SmoothDamp(transform.position, posOnLookStart, ref lookVel, 0.1f);
		// Share of the path already covered: 3 units from the look pose with 1 unit left gives
		// 0.75, which drives the rotation blend back to the saved rotation.
		float returnProgress = Vector3.Distance(transform.position, lastLookPos) / (Vector3.Distance(transform.position, lastLookPos) + Vector3.Distance(transform.position, posOnLookStart));
		transform.rotation = Quaternion.Lerp(lastLookRot, rotOnLookStart, returnProgress);
		camera.fieldOfView = Mathf.SmoothDamp(camera.fieldOfView, fovOnLookStart, ref fovVel, 0.1f);

		// The return ends within 0.1 units and 1 degree of the saved pose, and the rotator is
		// released.
		if (Vector3.Distance(transform.position, posOnLookStart) < 0.1f && Quaternion.Angle(transform.rotation, rotOnLookStart) < 1f)
		{
			returningFromLook = false;
			RotateAround rotator = GetComponentInChildren<RotateAround>();
			if (rotator != null)
			{
				rotator.target = null;
				rotator.ResetPan();
			}
		}
	}

	Vector3 GetInputPos()
	{
		// Uses the centroid of all touches, for example (100,200) and (300,400) give (200,300), or
		// the mouse if there is no touch. That screen point is turned into a world point with z
		// flattened to 0.
		Vector3 inputPos = Vector3.zero;
		if (Input.touchCount > 0)
		{
			Vector2 centerTouch = Vector2.zero;
			foreach (Touch t in Input.touches)
			{
				centerTouch += t.position;
			}
			centerTouch /= Input.touchCount;
			inputPos = centerTouch;
		}
		else
		{
			inputPos = Input.mousePosition;
		}
		
		inputPos = Camera.main.ScreenToWorldPoint(inputPos + new Vector3(0, 0, transform.position.z));
		inputPos.z = 0;

		if (camera.orthographic)
		{
			inputPos *= -1f;
		} 
		return inputPos;
	}

	void HandleMove()
	{
        if (moveTarget != null)
        {
            Vector3 pos = new Vector3(moveTarget.Value.x, moveTarget.Value.y, transform.position.z);
            transform.position = Vector3.SmoothDamp(transform.position, pos, ref moveTargetVel, 0.25f);
            if (Vector3.Distance(transform.position, pos) < .1f)
            {
                moveTarget = null;
            }
            return;
        }

        bool touchIsUI = false;
		// A touch over any UI element stops a new press from starting a pan.
		if (UnityEngine.EventSystems.EventSystem.current != null)
		{
			foreach (var touch in Input.touches)
			{
				if ( UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId))
				{
					touchIsUI = true;
				}
			}
		}

		// A new press starts only when none is active, input is not blocked, and neither the mouse
		// nor a touch is over UI.
		if (!touchDown && Input.GetMouseButtonDown(0) && !blocked)
		{
			if (UnityEngine.EventSystems.EventSystem.current == null || !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
			{
				if(!touchIsUI)
					PointerDown();
			}
		} 
		else if (touchDown)
		{			
			// When fingers are added or lifted the centroid jumps, so the start and last positions
			// are reset to avoid a sudden pan.
			if (Input.touchCount != touchCountOnStart)
			{
				
				touchCountOnStart = Input.touchCount;
				touchStart = GetInputPos();
				lastPos = touchStart;
			}
			// Both points get x scaled by the aspect ratio, so the 0.05 buffer means the same real
			// distance on both axes, which is 5% of screen height.
			if (!moveStarted && Vector2.Distance(Vector2.Scale(touchStartViewport, new Vector2((float)Screen.width / (float)Screen.height,1)), camera.ScreenToViewportPoint( Vector2.Scale(Input.mousePosition , new Vector2((float)Screen.width / (float)Screen.height, 1f)) )) > moveBuffer)
			{
				moveStarted = true;
			}
			if (moveStarted)
			{
				// Moves the camera by the change in world input position since the previous frame.
				transform.position += GetInputPos() - lastPos;
			}
            lastPos = GetInputPos();

        }


        
        if (touchDown && Input.GetMouseButtonUp(0))
		{
			EndMove();
		}


		// Keeps the view inside fixed world bounds. The lower-left y (plus 18 for an orthographic
		// camera) stays at or above -3 and the upper-right y at or below 70; x stays within -58 to
		// 58. Each axis gets at most one correction per frame, and the lower or left bound is
		// checked first.
		Vector3 camLowerLeft = camera.ScreenToWorldPoint(new Vector3(0, 0, 0));
		Vector3 camUpperRight = camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
		Vector3 camCorrection = Vector3.zero;

		float ctop = camLowerLeft.y;
		float cbottom = camUpperRight.y;

		float cleft = camLowerLeft.x;
		float cright = camUpperRight.x;

		if (camera.orthographic)
		{
			ctop += 18f;
		}

		if (ctop < -3f)
		{
			camCorrection += new Vector3(0, -3f - ctop, 0);
		}
		else if (cbottom > 70f)
		{
			camCorrection += new Vector3(0, 70f - cbottom, 0);
		}

		if (cleft < -58f)
		{
			camCorrection += new Vector3(-58f - cleft, 0, 0);
		}
		else if (cright > 58f)
		{
			camCorrection += new Vector3(58f - cright, 0, 0);
		}

		transform.position += camCorrection;
    }

	void PointerDown()
	{
		// Touching the scene cancels object following.
		following = false;

		touchDown = true;
		touchStart = GetInputPos();
		touchStartViewport = camera.ScreenToViewportPoint(Input.mousePosition);
		lastPos = touchStart;
		touchCountOnStart = Input.touchCount;
	}
	void EndMove()
	{
		touchDown = false;
		moveStarted = false;
		touchCountOnStart = 0;
	}

	//called by a building piece when the user touches it. Camera can't be moved while touch is in action
	public void BuildingPointerDown()
	{
		PointerDown();
	}

	public void BuildingPointerUp()
	{
		EndMove();
	}

	public void OnBlockingTouch()
	{
		// Blocking only stops new presses; a pan already in progress continues.
		blocked = true;
	}

	public void BlockingTouchReleased()
	{
		blocked = false;
	}

	float zoomStartWorldDistance;


	bool rotatorSet;
	void HandleZoom()
	{
		// The zooming flag lasts 0.1 s after the last two-finger frame so a pinch is still
		// reported briefly after it ends.
		if (zooming)
		{
			zoomedSince += Time.deltaTime;
			if(zoomedSince > 0.1f)
            {
                zooming = false;
            }
		}
		if (Input.touchCount == 2)
		{
			zooming = true;
			zoomedSince = 0f;
			// If the set touch began this frame...
			bool thisFrameTouch = false;
			// When any finger lands this frame, the baseline finger distance is reset so the pinch
			// does not jump.
			foreach(Touch t in Input.touches)
			{
				if(t.phase == TouchPhase.Began)
				{
					thisFrameTouch = true;
				}
			}

			
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);

			Camera cam = camera;

			Vector3 viewportZero = cam.ScreenToViewportPoint(touchZero.position);
			Vector3 viewportOne = cam.ScreenToViewportPoint(touchOne.position);

			if(thisFrameTouch)
			{
				zoomStartViewportDistance = Vector3.Distance(viewportZero, viewportOne);
				zoomStartCameraZ = -transform.position.z;
			}
			float touchDistance = Vector3.Distance(viewportZero, viewportOne);

			// If the camera is orthographic...
			if (cam.orthographic)
			{
				// ... change the orthographic size based on the change in distance between the touches.
				cam.orthographicSize += ((touchDistance - zoomStartViewportDistance) * 100f) * orthoZoomSpeed * -10;

				cam.orthographicSize = Mathf.Max(cam.orthographicSize, minOrto);
				cam.orthographicSize = Mathf.Min(cam.orthographicSize, maxOrto);
			}
			// else is a persp camera
			else 
			{
				Vector3 newPos = new Vector3( transform.position.x, transform.position.y, transform.position.z);
				// Spreading by 0.1 moves z by +10 toward the scene, clamped to the perspective
				// range.
				newPos.z += ((touchDistance - zoomStartViewportDistance) * 100f);
				newPos.z = Mathf.Clamp(newPos.z, minPersp, maxPersp);
				
				transform.position = newPos;
			}
			// The baseline moves every frame, so each frame applies only that frame's change in
			// finger distance.
			zoomStartViewportDistance = Vector3.Distance(viewportZero, viewportOne);
			zoomStartCameraZ = -transform.position.z;
		}
		
		float scrollWheelInput = Input.GetAxis("Mouse ScrollWheel");
		if (Mathf.Abs(scrollWheelInput) > 0f)
		{
			if (camera.orthographic)
			{
				// One scroll unit changes orthographic size by 0.8; when zooming in short of the
				// minimum, the camera also moves 10% of the way toward the mouse's world point.
				camera.orthographicSize += -(scrollWheelInput) * orthoZoomSpeed * 20f;
				camera.orthographicSize = Mathf.Max(camera.orthographicSize, minOrto);
				camera.orthographicSize = Mathf.Min(camera.orthographicSize, maxOrto);

				if (scrollWheelInput > 0 && camera.orthographicSize != minOrto)
				{
					Vector3 mouseWorldPoint1 = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					Vector3 center = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0));
					Vector3 offset = mouseWorldPoint1 - center;
					transform.position += (offset * 0.1f);
				}
			}
			else
			{
				Vector3 newPos = transform.position;
				// The double negative nets to z += scroll * 2, so scrolling up moves closer.
				newPos.z -= -(scrollWheelInput) * perspectiveZoomSpeed * 20f;
				newPos.z = Mathf.Clamp(newPos.z, minPersp, maxPersp);
				transform.position = newPos;
			}
		}
	}


	public void StartFollowing(Vector3 pos, GameObject go)
	{
		// Calls made while already following are ignored, so the first object keeps the camera.
		if (!following)
		{
			gameObjectToFollow = go;
			following = true;
			followedLastPos = pos;
		}
	}

	public void StopFollowing()
	{
		following = false;
		gameObjectToFollow = null;
	}
	public void StopFollowing(GameObject go)
	{
		// Only the object being followed can end following this way.
		if (gameObjectToFollow == go)
		{
			StopFollowing();
		}
	}

	public void ReportFollowedObjectPos(Vector3 pos, GameObject go)
	{
		if (following && gameObjectToFollow == go)
		{
			// Following pauses at the farthest zoom.
			if (this.camera.transform.position.z > minPersp)
			{
				Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
				float scrXOff = Mathf.Abs(screenPos.x - Screen.width * 0.5f);
				// Positive only when the object is more than 30% of screen height from centre:
				// with a height of 1000, 350 px off gives 50.
				float scrYOff = Mathf.Abs(screenPos.y - Screen.height * 0.5f) - Screen.height * 0.3f;

				// The camera follows when the object moves further toward the screen side it
				// already sits on, or when it is far off centre vertically.
				bool move = (Mathf.Sign(screenPos.x - Screen.width * 0.5f) == Mathf.Sign(pos.x - followedLastPos.x) && scrXOff > 0f) || scrYOff > 0f;

				Vector3 delta = pos - followedLastPos;
				if (move)
					transform.position += delta;


				// The last position is updated even without a move, so deltas never build up.
				followedLastPos = followedLastPos + delta;
			}
		
		}
	}

	public void OnDisplayInspectRoom (BuildingPiece buildingPiece)
	{
		// Offset works out to (-19.8, 0, -29.7) from the building.
		OnPanCameraToTarget(buildingPiece.transform, new Vector3(-30f,0f,-45f) * 0.66f);
	}

	public void OnHideInspectRoom ()
	{
		OnResetCameraPan();
	}

	public void OnPanCameraToTarget(Transform target, Vector3 offset)
	{
		// Requests are ignored while a flight out or back is running.
		if ((lookTarget != null)  || returningFromLook)
		{
			return;
		}
		if (camera.orthographic)
		{
			transform.position = new Vector3(target.position.x, target.position.y, transform.position.z);
			return;
		}
		lookTarget = target;
		lookOffset = offset;
		lookTargetFov = 30f;

		lookUITarget = GameObject.FindGameObjectWithTag("inspect 3d target");

		lookCenterPos = transform.position;
		// Saves the starting pose for the return flight and resets damping velocities so the new
		// flight starts smoothly.
		posOnLookStart = transform.position;
		rotOnLookStart = transform.rotation;
		fovOnLookStart = camera.fieldOfView;

		lookVel = Vector3.zero;
		fovVel = 0f;
		rotatorSet = false;

		EndMove();
		if (GetComponentInChildren<AccelerationPanning>() != null)
		{
			GetComponentInChildren<AccelerationPanning>().panEnabled = false;
		}
		// Clears the flag so a pending re-enable from an earlier reset does not turn panning back
		// on during this look.
		confirmReEnableAccelerator = false;
    }

	public void OnResetCameraPan()
	{
		if (camera.orthographic)
		{
            return;
		}
		lookTarget = null;
		returningFromLook = true;
		lastLookPos = transform.position;
		lastLookRot = transform.rotation;

		EndMove();

		confirmReEnableAccelerator = true;
		// Acceleration panning comes back after 1 second only if no new look started in that time.
		DelayThenDo(1f, delegate()
		{
			if (confirmReEnableAccelerator && GetComponentInChildren<AccelerationPanning>() != null)
			{
				GetComponentInChildren<AccelerationPanning>().panEnabled = true;
			}
		});
	}

    public void OnMoveCameraToTarget(Vector3 worldPosition)
    {
        // Stored for HandleMove, which glides there and drops the target within 0.1 units.
        moveTarget = worldPosition;
    }

	bool confirmReEnableAccelerator;

	float zoomStartViewportDistance;
	float zoomStartCameraZ;

	public void ViewEntireCastle(){
		
		List<DestroyablePiece> allPieces = DestroyablePiece.GetAllPieces();
		List<ConstructionPiece> allConstrPieces = new List<ConstructionPiece>();

		float left = float.PositiveInfinity;
		float right = float.NegativeInfinity;
		// Top and bottom start at 0, so the framed height always reaches y = 0 and, after the
		// margin, bottom is -13.
		float top = 0f;
		float bottom = 0f;
		foreach (DestroyablePiece piece in allPieces)
		{
			Vector3 pos = piece.transform.position;
			if (pos.x < left)
			{
				left = pos.x;
			}
			if (pos.x > right)
			{
				right = pos.x;
			}
			if (pos.y > top)
			{
				top = pos.y;
			}
		}
		foreach (ConstructionPiece piece in allConstrPieces)
		{
			Vector3 pos = piece.transform.position;
			if (pos.x < left)
			{
				left = pos.x;
			}
			if (pos.x > right)
			{
				right = pos.x;
			}
			if (pos.y > top)
			{
				top = pos.y;
			}
		}


		Camera cam = camera;
		float aspect = (float)Screen.width / (float)Screen.height;
		float margin = 13;
		left -= margin;
		right += margin;
		top += margin;
		bottom -= margin;
		

		if(cam.orthographic){
			// Example: x from -53 to 53 and y from -13 to 43 at 16:9 give max(106 / 1.78, 56) / 2
			// ≈ 29.8, centred at (0, 15).
			cam.orthographicSize = Mathf.Max( (right-left) / aspect, (top - bottom)) / 2;
			transform.position = new Vector3(left * 0.5f + right * 0.5f, top * 0.5f + bottom * 0.5f, transform.position.z);
		}
		else{
			float maxDist = Mathf.Max((right-left), (top - bottom));

			// Distance at which half the larger extent fills half the field of view: with a 60
			// degree field and a span of 106, 53 / tan 30° ≈ 91.8, so z ≈ -91.8. This result is
			// not clamped to the perspective zoom range.
			float newZ= maxDist * 0.5f / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) ;

			transform.position = new Vector3(left * 0.5f + right * 0.5f, top * 0.5f + bottom * 0.5f, -newZ);
		}
	}

	public void OnCastleLoaded()
    {
		ViewEntireCastle();
    }
}
