/*
 * Base for touchable objects. A pointer-down within 0.35 seconds of the last one becomes a double
 * click and any other becomes a plain press, pointer-up is passed on, and subclasses override the
 * empty virtual hooks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class InputObject : GameViewBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {

	bool blockingTouchDown;
	protected bool blockOnlyInBuild = true;

	protected virtual void DoOnMouseDown() {}

	protected virtual void DoOnMouseUp() {}

	protected virtual void DoOnDoubleClick() {}

	public void OnPointerDown(PointerEventData data)
	{
		if (Time.time - lastPointerDownAt < 0.35f) 
		{
			DoOnDoubleClick ();
		} 
		else 
		{
			DoOnMouseDown ();
		}
		// The time is updated after either branch, so a third quick press also counts as a double
		// click.
		lastPointerDownAt = Time.time;
	}

	public void OnPointerUp(PointerEventData data)
	{
		DoOnMouseUp ();
	}

	float lastPointerDownAt;

	protected virtual void LateUpdate()
	{
	}

	void OnDestroy()
	{
		base.OnDestroy ();
		// Releases a PinchZoom touch block if this object still held one when it was destroyed.
		if (blockingTouchDown) 
		{
			blockingTouchDown = false;
			PinchZoom.GetSingleton ().BlockingTouchReleased ();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
	}
}
