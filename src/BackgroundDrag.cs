/*
 * Game-view component with a public drag handler that takes event system data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class BackgroundDrag : GameViewBehaviour {
	public void OnDrag(BaseEventData data)
	{
	}
}
