/*
 * Passes move and selection callbacks on to the BuildingPiece on the same object, which it looks
 * up once and caches.
 */
using UnityEngine;

[RequireComponent(typeof(BuildingPiece))]
public class BuildingMoveObserver : MoveObserver {

    private BuildingPiece building;

    void Start()
    {
        
    }

    private BuildingPiece GetBuilding()
    {
        // The lookup happens on first use, so callbacks work whatever order they come in.
        if(building == null)
        {
            building = GetComponent<BuildingPiece>();
        }
        return building;
    }

    public override void OnMoved()
    {
        GetBuilding().OnMoved();
    }

    public override void OnMoveCompleted()
    {
        GetBuilding().OnMoveCompleted();
    }

    public override void OnSelect()
    {
        GetBuilding().OnSelect();
    }

    public override void OnDeselect()
    {
        GetBuilding().OnDeselect();
    }
}
