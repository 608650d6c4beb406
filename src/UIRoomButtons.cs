/*
 * The holder of the Build view's room buttons. While a room is dragged out of its button the
 * buttons are hidden; when the room is let go, or its placement is refused, they come back and
 * each button updates its price, count and limit.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class UIRoomButtons : GameViewBehaviour, IBuildShowRoomsHandler
{
    #region IBuildShowRoomsHandler Members

    public void OnTemporarilyHideRooms()
    {
        GetComponent<CanvasGroup>().alpha = 0f;
    }

    public void OnReturnRooms()
    {
        GetComponent<CanvasGroup>().alpha = 1f;
        BroadcastToHierarchy<IShowUIElementHandler>(gameObject, (x, y) => x.OnUIElementShown());
    }
    #endregion
}
