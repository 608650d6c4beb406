/*
 * Marks the reach of the wall being placed. OnShowWallRange moves the marker to the given point,
 * enables the wood or stone range graphic and places the target. OnHideWallRange turns all three
 * off, and Start calls it so that nothing shows before the first call.
 */
using UnityEngine;

public class WallRangeIndicator : GameViewBehaviour, IWallRangeHandler
{
    public GameObject woodRoot;
    public GameObject stoneRoot;
    public GameObject target;

    void Start()
    {
        OnHideWallRange();
    }

    public void OnShowWallRange(Vector2 world, Vector2 targetPosition, ConstructionPiece.PieceType pieceType)
    {
        transform.position = world;

        if (pieceType == ConstructionPiece.PieceType.WOOD)
        {
            // Checking activeSelf first skips SetActive when the root is already shown.
            if (!woodRoot.activeSelf)
            {
                woodRoot.SetActive(true);
            }
        }
        else if (pieceType == ConstructionPiece.PieceType.STONE)
        {
            if (!stoneRoot.activeSelf)
            {
                stoneRoot.SetActive(true);
            }
        }

        if (!target.activeSelf)
        {
            target.SetActive(true);
        }

        target.transform.position = targetPosition;
    }

    public void OnHideWallRange()
    {
        woodRoot.SetActive(false);
        stoneRoot.SetActive(false);
        target.SetActive(false);
    }
}
