/*
 * In build mode, lets the player select an object and drag it on a grid. A press starts a hold.
 * Holding for 0.5 s without a drag or pinch selects the object and starts moving it, keeping the
 * offset between pointer and object. While the object moves, its position follows the pointer and
 * snaps to the grid. MoveObserver components on the same GameObject are told about select, move,
 * move completion and deselect, and a static field lets only one object be selected at a time.
 */
using UnityEngine;

public class MovableObject : InputObject
{
	public bool selected = false;
	public bool moving = false;
	public bool movable = true;
	/// <summary>
	/// Set by a press on this object and cleared in LateUpdate, so a press elsewhere can be told
	/// apart from a press on the object.
	/// </summary>
	private bool clicked = false;
	private static MovableObject selectedObject = null;
	public Vector2 offset = new Vector2 (1, 0); // Set this to halfways of the object if the pivot isn't located in the middle.
	public float holdStartedAt;
	public bool holding = false;
	private Vector2 startTouchOffset;

	void Start()
	{
		OnStart();
	}

	protected virtual void OnStart()
	{
	}

	void Update()
	{
		if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.BUILD)
			return;
		
		// Holding X seconds in place drag it and "pencil" it
		if (movable && holding && !selected && Time.time - holdStartedAt > 0.5f && !PinchZoom.currentTouchIsDragOrPinch) {
			PinchZoom.GetSingleton().BuildingPointerUp();
			SelectObject();
			moving = true;
			// Recorded so the object keeps its distance from the pointer instead of jumping its
			// pivot under it.
			startTouchOffset = transform.position - Helper.MousePosOnGrid();
		}

		// If object is moving, update objects position
		if (moving && Input.touchCount < 2)
			MoveObject();

		// If mouse up or we have two touches "let go" of the object
		if (moving && (Input.GetMouseButtonUp(0) || Input.touchCount > 1)) {
			// A second finger ends the drag so a pinch can take over, and MoveDone then notifies
			// the observers.
			moving = false;
			MoveDone();
		}

		// Once the touch turns into a drag or pinch, the hold is cancelled so it can no longer
		// select the object.
		if (holding && PinchZoom.currentTouchIsDragOrPinch) {
			holding = false;
		}

		// Notify subclass about update
		OnUpdate();
	}

	protected override void LateUpdate() {
		base.LateUpdate();
		// A press this frame that did not set clicked deselects the object.
		if(selected && !clicked && Input.GetMouseButtonDown(0))
			DeselectObject();
		clicked = false;
	}

	protected virtual void OnUpdate()
	{
	}

	protected override void DoOnMouseDown ()
	{
		if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.BUILD)
			return;
		
		// Only a press on an unselected object calls BuildingPointerDown. A press on a selected
		// one starts moving at once.
		if (!selected) {
			PinchZoom.GetSingleton().BuildingPointerDown();
		}
		clicked = true;
		// Drag object if selected
		if (selected && !moving) {
			moving = true;
		}
		holdStartedAt = Time.time;
		holding = true;
	}

	protected override void DoOnMouseUp ()
	{
		base.DoOnMouseUp();
		if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.BUILD)
			return;
		holding = false;
		if (selected)
			DeselectObject();
	}

	private void MoveObject() {
		// Ignores pointer movement that changes the offset by less than one unit. Example: with
		// startTouchOffset (1,0) and the object at (5,0), a pointer at (4.5,0) gives distance 0.5,
		// so nothing happens. A pointer at (3,0) gives 1, which moves the object to (4,0).
		if( Vector2.Distance(transform.position - Helper.MousePosOnGrid(), startTouchOffset) < 1f) {
			return;
		}
		// Update objects position
		transform.position = Helper.MousePosOnGrid() + (Vector3)startTouchOffset;
		UpdateObjectPos();
	}

	public virtual void SelectObject() {
		if (selectedObject != null)
			selectedObject.DeselectObject();
		selectedObject = this;
		selected = true;
		MoveObserver[] observers = GetComponents<MoveObserver>();
		foreach (MoveObserver obs in observers) {
			obs.OnSelect();
		}
	}

	protected virtual void ColorizeObject(Color color) {
		MeshRenderer[] rends = GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer rend in rends) {
			foreach (Material mat in rend.materials) {
				mat.SetColor ("_HighLightColor", color);
			}
		}
	}


	protected virtual void DeselectObject() {
		selected = false;
		selectedObject = null;
		MoveObserver[] observers = GetComponents<MoveObserver>();
		foreach (MoveObserver obs in observers) {
			obs.OnDeselect();
		}
	}

	public virtual void UpdateObjectPos() {
		Vector3 pos = transform.position;
		// Sets z to 0 before snapping. RoundPositionToGrid uses offset to place the pivot, and
		// observers get OnMoved after each snap.
		pos.z = 0f;
		pos = Helper.RoundPositionToGrid(pos, offset);
		transform.position = pos;
		MoveObserver[] observers = GetComponents<MoveObserver>();
		foreach (MoveObserver obs in observers) {
			obs.OnMoved();
		}
	}

	public virtual void MoveDone() {
		MoveObserver[] observers = GetComponents<MoveObserver>();
		foreach (MoveObserver obs in observers) {
			obs.OnMoveCompleted();
		}
	}

	/// <summary>
	/// Starts moving at once, with no hold and no selection.
	/// </summary>
	public void StartWithMove()
	{
		moving = true;
	}
}
