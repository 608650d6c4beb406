using UnityEngine;

/// <summary>
/// Components deriving from this class are notified by the MovableObject on the same GameObject
/// when it is selected, deselected, moved and when a move is completed.
/// </summary>
public abstract class MoveObserver : MonoBehaviour {
	
	// get called at the end of moving. Do stuff that should be done after being moved.
	public abstract void OnMoveCompleted();

	// get called while moving. do stuff that shuld be done while being moved...
	public abstract void OnMoved();

	public abstract void OnSelect();

	public abstract void OnDeselect();
}
