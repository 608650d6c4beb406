/*
 * Draws a build-mode outline around one room. SetBuilding parents the canvas to the room and sizes
 * it to the room's build collider. Update then picks one of four outline images from whether the
 * room has been validated and whether it sits on a floor. Both methods do nothing outside the
 * Build view.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRoomOutlineHud : GameViewBehaviour {
    BuildingPiece room;
    public Canvas canvas;
    public Image placed;
    public Image misplaced;
    public Image placedWip;
    public Image misplacedWip;
    internal BuildingPiece GetBuildingPiece() {
        return room;
    }
    internal void SetBuilding(BuildingPiece room) {
        // Outside Build the call is ignored, so the stored room keeps its old value.
        if (currentGameView != GameViewController.GameView.Build) return;
        if (room == null) {
            this.room = room;
            return;
        }
        this.room = room;
        transform.SetParent(room.transform);
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        RectTransform rt = canvas.GetComponent<RectTransform>();
        Vector2 offset = room.buildModeCollider.offset;
        float xSize = room.buildModeCollider.bounds.size.x;
        float ySize = room.buildModeCollider.bounds.size.y;            
        // Example: a collider 4 by 2 with offset (1, 0) gives offsetMax (3, 1) and offsetMin (-1,
        // -1).
        rt.offsetMax = new Vector2(xSize / 2f, ySize / 2f) + offset;
        rt.offsetMin = new Vector2(-xSize / 2f, -ySize / 2f) + offset;
    }

    void Update() {
        if (currentGameView != GameViewController.GameView.Build) return;
        if (room == null) return;
        placed.enabled = room.HasBeenValidated() && room.placedToAFloor;
        misplaced.enabled = room.HasBeenValidated() && !room.placedToAFloor;
        placedWip.enabled = !room.HasBeenValidated() && room.placedToAFloor;
        misplacedWip.enabled = !room.HasBeenValidated() && !room.placedToAFloor;
    }
}
