using UnityEngine;

/// <summary>
/// Base to share methods between wall and wall group.
/// </summary>
public interface ConstructionPieceBase
{
    /// <summary>
    /// Gets the minimal, left or bottom, start point of the wall or wall group.
    /// </summary>
    /// <returns>The start point as a ConnectionPoint.</returns>
    ConnectionPoint GetStartPoint();

    /// <summary>
    /// Gets the end of the wall or wall group.
    /// </summary>
    /// <returns>The end point as a ConnectionPoint.</returns>
    ConnectionPoint GetEndPoint();
}
