/*
 * Finds the closed loops formed by construction pieces and their connection points, and gives each
 * loop a Room backdrop. SolveRooms is the entry point: it discards earlier rooms, links
 * neighbouring ground-level points with temporary floor pieces, then walks the graph from every
 * piece four ways. SolveRoom turns at each point using the angular order from IsCloser, backtracks
 * out of dead ends, and keeps a loop only if it closed and its winding matches the walk direction.
 * MaybeAddRoom drops loops whose walls match an existing room, and CreateRoomGraphics builds the
 * GameObject. The static rooms list holds the state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Random = UnityEngine.Random;

public class RoomSolver : MonoBehaviour
{
    static List<Room> rooms = new List<Room>();
    /// <summary>
    /// Does nothing in BUILD view mode. Old rooms are removed with DestroyImmediate, so they are
    /// gone before the new ones are created in the same frame.
    /// </summary>
    public static void SolveRooms(Material mat, Material buildingMat)
    {
        if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.BUILD)
        {
            return;
        }

        foreach (Room room in rooms)
        {
            if (room != null)
            {
                DestroyImmediate(room.gameObject);
            }
        }

        rooms.Clear();

        // Clears floor pieces made by the previous call before new ones are linked.
        foreach (ConnectionPoint cp in FindObjectsOfType<ConnectionPoint>())
        {
            cp.innerBuildingPieces.Clear();
        }

        foreach (ConnectionPoint currentCon in FindObjectsOfType<ConnectionPoint>())
        {
            // For each point at ground height (y close to -4), links the nearest other ground
            // point strictly to its right. Example: ground points at x 0, 3 and 5 give floor
            // pieces 0-3 and 3-5, while 5 gets none.
            if (Helper.IsClose(currentCon.transform.position.y, -4))
            {
                ConnectionPoint closestConnection = null;
                float distance = float.PositiveInfinity;
                foreach (ConnectionPoint con in FindObjectsOfType<ConnectionPoint>())
                {
                    if (con != currentCon)
                    {
                        if (Helper.IsClose(con.transform.position.y, -4))
                        {
                            if (currentCon.transform.position.x < con.transform.position.x)
                            {
                                float newDistance = Vector3.Distance(currentCon.transform.position, con.transform.position);
                                if (newDistance < distance)
                                {
                                    distance = newDistance;
                                    closestConnection = con;
                                }
                            }
                        }
                    }
                }

                if (closestConnection != null)
                {
                    // The floor piece starts at the right neighbour and ends at the current point.
                    // It is registered on both points, so GetPieces from either end finds it.
                    InnerConstructionPiece cp = new InnerConstructionPiece();
                    cp.startPoint = closestConnection;
                    cp.endPoint = currentCon;
                    currentCon.innerBuildingPieces.Add(cp);
                    closestConnection.innerBuildingPieces.Add(cp);
                }
            }
        }

        // Each piece is tried from each endpoint in both turning directions. One loop can be found
        // several times; MaybeAddRoom removes the repeats.
        foreach (ConstructionPiece piece in FindObjectsOfType(typeof(ConstructionPiece)))
        {
            if (piece.startPoint == null || piece.endPoint == null) continue;

            // Clockwise piece - end at start
            MaybeAddRoom(SolveRoom(piece, piece.startPoint, piece.endPoint, true), mat, buildingMat);
            // Non-clockwise piece - end at start
            MaybeAddRoom(SolveRoom(piece, piece.startPoint, piece.endPoint, false), mat, buildingMat);
            // Clockwise piece - end at end
            MaybeAddRoom(SolveRoom(piece, piece.endPoint, piece.startPoint, true), mat, buildingMat);
            // Non-clockwise pice - end at end
            MaybeAddRoom(SolveRoom(piece, piece.endPoint, piece.startPoint, false), mat, buildingMat);
        }
    }

    /// <summary>
    /// A found loop counts as a duplicate when an existing room has the same number of walls and
    /// every one of its walls appears in the new list. Otherwise a Room is built and stored.
    /// </summary>
    private static void MaybeAddRoom(Room.RoomModel room, Material mat, Material buildingMat)
    {
        if (room != null)
        {
            bool isDifferent = true;
            foreach (Room existingRoom in rooms)
            {
                if (existingRoom.walls.Count == room.walls.Count)
                {
                    bool isSame = true;
                    foreach (ConstructionPieceBase existingPiece in existingRoom.walls)
                    {
                        if (!room.walls.Contains(existingPiece))
                        {
                            isSame = false;
                        }
                    }
                    if (isSame)
                    {
                        isDifferent = false;
                    }
                }
            }
            if (isDifferent)
            {
                rooms.Add(CreateRoomGraphics(room, mat, buildingMat));
            }
        }
    }

    /// <summary>
    /// Walks from currentPoint, turning at each point to the next or previous neighbour in angular
    /// order, until it gets back to start or runs out of options. It returns the model only if the
    /// loop closed with the expected winding, otherwise null.
    /// </summary>
    private static Room.RoomModel SolveRoom(ConstructionPiece piece, ConnectionPoint start, ConnectionPoint currentPoint, bool clockwise)
    {
        int solveDirection = clockwise ? 1 : -1;

        // This piece is always irreplaceable, since it is part of what defines the room
        ConstructionPieceBase currentConstruction = piece;

        // Where we currently are
        Room.RoomModel room = new Room.RoomModel();

        room.solveDirection = solveDirection;
        // Add start point
        room.points.Add(start);
        room.points.Add(currentPoint);
        // The starting piece is added here and again as currentConstruction on the first step, so
        // it appears twice at the head of walls.
        room.walls.Add(piece);


        // In case of a dead end
        Stack<KeyValuePair<ConnectionPoint, ConstructionPieceBase>> oldPositions = new Stack<KeyValuePair<ConnectionPoint, ConstructionPieceBase>>();
        Stack<ConnectionPoint> oldPreviousCenteres = new Stack<ConnectionPoint>();

        bool done = false;
        bool wasDone = false;

        // Never shrinks, even when backtracking, so a point that led to a dead end is not offered
        // again.
        HashSet<ConnectionPoint> pointsChecked = new HashSet<ConnectionPoint>();

        ConnectionPoint previousCenter = start;

        while (!done)
        {
            // The next construction we should check
            ConstructionPieceBase nextConstruction = null;

            // Add point to points checked
            pointsChecked.Add(currentPoint);

            // Current test center
            ConnectionPoint center = null;

            // Create an ordered list of the closest connections
            List<ConnectionPoint> orderedList = new List<ConnectionPoint>();
            // previousCenter is always in the list, because the next turn is chosen by its
            // position relative to the point we came from.
            orderedList.Add(previousCenter);

            // Get all pieces from the current point we are looking for from
            List<ConstructionPieceBase> pieces = GetPieces(currentPoint);

            // Add points from each piece
            pieces.ForEach(dp =>
                {
                    var newCp = dp.GetStartPoint() == currentPoint ? dp.GetEndPoint() : dp.GetStartPoint();
                    // Candidates skip points already checked, walls already in the room and null
                    // endpoints.
                    if (!pointsChecked.Contains(newCp) && !room.walls.Contains(dp) && newCp != null)
                    {
                        orderedList.Add(newCp);
                    }
                });

            // Positional only sort based on the current point
            Vector3 sortCenter = currentPoint.transform.position;
            orderedList.Sort((ConnectionPoint p1, ConnectionPoint p2) => Math.Sign(IsCloser(sortCenter, p1.transform.position, p2.transform.position)));

            // Find out what the one is to the left to ourselves
            int foundIdx = orderedList.IndexOf(previousCenter);
            // Needs at least one candidate besides previousCenter.
            if (orderedList.Count > 1 && foundIdx > -1)
            {
                // Get the one that is before/after ourselves
                int idx;
                // Clockwise takes the entry after previousCenter and counter-clockwise the entry
                // before it, wrapping at the ends. Example: with the list [A, prev, B], clockwise
                // picks B and counter-clockwise picks A; if prev were last, clockwise would wrap
                // to A.
                if (clockwise)
                {
                    idx = foundIdx + 1;
                }
                else
                {
                    idx = foundIdx - 1;
                }

                // We went overboard
                if (idx > orderedList.Count - 1)
                {
                    idx = 0;
                }
                else if (idx < 0)
                {
                    idx = orderedList.Count - 1;
                }
                center = orderedList[idx];

                // This happens only when previousCenter is in the list twice, for example when
                // start is also offered as a neighbour. Going straight back is refused.
                if (center == previousCenter)
                {
                    center = null;
                }

                if (center != null)
                {
                    // Find the piece we need with the two pivots we have
                    foreach (ConstructionPieceBase cp in pieces)
                    {
                        if (cp.GetStartPoint() == center || cp.GetEndPoint() == center)
                        {
                            if (cp.GetStartPoint() == currentPoint || cp.GetEndPoint() == currentPoint)
                            {
                                nextConstruction = cp;
                            }
                        }
                    }
                }
            }

            // Check if we found a next - if there is a path left to test
            if (nextConstruction != null)
            {
                // Mark this piece as traversed
                room.walls.Add(currentConstruction);
                if (center == start)
                {
                    done = true;
                    wasDone = true;
                    room.walls.Add(nextConstruction);
                }
                else
                {
                    oldPositions.Push(new KeyValuePair<ConnectionPoint, ConstructionPieceBase>(currentPoint, currentConstruction));
                    oldPreviousCenteres.Push(previousCenter);
                    previousCenter = currentPoint;
                    currentConstruction = nextConstruction;
                    currentPoint = center;

                    room.points.Add(currentPoint);
                }
            }
            else
            {
                // With nothing left to backtrack to, the walk ends with wasDone false, so null is
                // returned.
                if (oldPositions.Count == 0)
                {
                    done = true;
                }
                else
                {
                    // Cuts points and walls back to the first occurrence of the saved point and
                    // piece, then resumes from there with the earlier previous centre.
                    var oldPosition = oldPositions.Pop();
                    var tryPoints = new List<ConnectionPoint>();
                    foreach (ConnectionPoint p in room.points)
                    {
                        tryPoints.Add(p);
                        if (p == oldPosition.Key)
                        {
                            break;
                        }
                    }
                    var tryPieces = new List<ConstructionPieceBase>();
                    foreach (ConstructionPieceBase p in room.walls)
                    {
                        tryPieces.Add(p);
                        if (p == oldPosition.Value)
                        {
                            break;
                        }
                    }
                    room.points = tryPoints;
                    room.walls = tryPieces;
                    currentConstruction = oldPosition.Value;
                    currentPoint = oldPosition.Key;

                    previousCenter = oldPreviousCenteres.Pop();
                }
            }
        }

        // Shoelace sum of (x2 - x1)(y2 + y1) over every edge, including the closing one, which is
        // positive for a clockwise outline. Example: the counter-clockwise square (0,0), (1,0),
        // (1,1), (0,1) sums to -2.
        float result = 0;
        ConnectionPoint start1 = null;
        ConnectionPoint start2 = null;

        foreach (ConnectionPoint point in room.points)
        {
            if (start2 != null)
            {
                result += (point.transform.position.x - start2.transform.position.x) * (point.transform.position.y + start2.transform.position.y);
            }
            else
            {
                start1 = point;
            }
            start2 = point;
        }
        result += (start1.transform.position.x - start2.transform.position.x) * (start1.transform.position.y + start2.transform.position.y);

        // Unity's Mathf.Sign returns 1 for 0, so a zero-area outline passes only for a clockwise
        // walk.
        if (wasDone && (solveDirection == Mathf.Sign(result)))
        {
            return room;
        }
        else
        {
            return null;
        }
    }

    // Compare 
    private static float IsCloser(Vector3 center, Vector3 a, Vector3 b)
    {
        // Points with dx >= 0, including straight up and straight down, sort after points with dx
        // < 0.
        if (a.x - center.x >= 0 && b.x - center.x < 0)
            return 1;
        if (a.x - center.x < 0 && b.x - center.x >= 0)
            return -1;
        if (a.x - center.x == 0 && b.x - center.x == 0)
        {
            if (a.y - center.y >= 0 || b.y - center.y >= 0)
                return a.y - b.y;
            return b.y - a.y;
        }

        // compute the cross product of vectors (center -> a) x (center -> b)
        float det = (a.x - center.x) * (b.y - center.y) - (b.x - center.x) * (a.y - center.y);
        if (det < 0)
            return 1;
        if (det > 0)
            return -1;

        // points a and b are on the same line from the center
        // check which point is closer to the center
        float d1 = (a.x - center.x) * (a.x - center.x) + (a.y - center.y) * (a.y - center.y);
        float d2 = (b.x - center.x) * (b.x - center.x) + (b.y - center.y) * (b.y - center.y);
        return d1 - d2;
    }

    /// <summary>
    /// Cleans up the model, draws debug outlines, and creates a BackDrop GameObject with a renderer
    /// and an initialised Room.
    /// </summary>
    private static Room CreateRoomGraphics(Room.RoomModel room, Material mat, Material buildingMat)
    {
        bool first = true;
        Vector2 firstPoint = new Vector2();
        Vector2 lastPoint = new Vector2();
        Vector2 avgPoint = Vector2.zero;

        List<ConnectionPoint> newPoints = new List<ConnectionPoint>();
        // Points within 0.1 units of an earlier kept point are dropped, and the first one is kept.
        foreach (ConnectionPoint cp in room.points)
        {
            bool isNew = true;
            foreach (ConnectionPoint cp2 in newPoints)
            {
                if (Vector3.Distance(cp2.transform.position, cp.transform.position) < 0.1f)
                {
                    isNew = false;
                }
            }
            if (isNew)
            {
                newPoints.Add(cp);
            }
        }

        room.points = newPoints;
        foreach (ConnectionPoint point in room.points)
        {
            Vector3 pos = point.transform.position;
            avgPoint += new Vector2(pos.x, pos.y);
        }

        // avgPoint is used only as the target of the debug rays below.
        avgPoint /= room.points.Count;

        int i = 0;
        foreach (ConnectionPoint point in room.points)
        {
            var pointV = (Vector2)point.transform.position;
            if (first)
            {
                first = false;
                firstPoint = pointV;
            }
            else
            {
                // Debug rays last 3 seconds. Each outline edge and spoke to the average fades from
                // white toward red by 0.2 per edge.
                Debug.DrawRay(new Vector3(lastPoint.x, lastPoint.y, -3), (pointV - lastPoint), new Color(1, 1 - i * 0.2f, 1 - i * 0.2f), 3f);
                i++;
            }
            lastPoint = point.transform.position;

            Debug.DrawRay(new Vector3(pointV.x, pointV.y, -3), avgPoint - pointV, new Color(1, 1 - i * 0.2f, 1 - i * 0.2f), 3f);
        }

        Debug.DrawRay(new Vector3(lastPoint.x, lastPoint.y, -3), (firstPoint - lastPoint), new Color(1, 1 - i * 0.2f, 1 - i * 0.2f), 3f);

        GameObject g = new GameObject("BackDrop");
        // Throws if no GameObject named Construction exists, because Find then returns null.
        g.transform.parent = GameObject.Find("Construction").transform;

        Vector3 p = g.transform.position;
        // Set after parenting, so this is the object's world z.
        p.z = -0.55f;
        g.transform.position = p;

        var v = g.transform.localScale;
        v.z *= 1;
        g.transform.localScale = v;

        // The renderer is added before the Room, so Init's GetComponent<MeshRenderer> finds it.
        MeshRenderer renderer = g.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
        renderer.material = mat;

        Room script = g.AddComponent<Room>();
        script.buildingMat = buildingMat;
        // walls is the model's list itself, while points are copied into a new array.
        script.walls = room.walls;
        script.points = room.points.ToArray();
        script.solveDirection = room.solveDirection;

        // Must come after the assignments above, which Init reads.
        script.Init();
        return script;
    }

    /// <summary>
    /// Copies a piece as an InnerConstructionPiece and replaces any endpoint equal to cp's primary
    /// point or one of its secondary points with cp itself. SolveRoom's endpoint checks against the
    /// current point then match pieces attached to linked points.
    /// </summary>
    private static InnerConstructionPiece GetReplacedPiece(ConnectionPoint cp, ConstructionPieceBase piece)
    {
        InnerConstructionPiece newPiece = new InnerConstructionPiece();
        newPiece.endPoint = piece.GetEndPoint();
        newPiece.startPoint = piece.GetStartPoint();

        if (newPiece.endPoint == cp.primaryPoint || cp.secondaryPoints.Contains(newPiece.endPoint))
        {
            newPiece.endPoint = cp;
        }
        if (newPiece.startPoint == cp.primaryPoint || cp.secondaryPoints.Contains(newPiece.startPoint))
        {
            newPiece.startPoint = cp;
        }

        return newPiece;
    }

    /// <summary>
    /// Returns every piece that touches cp, and an empty list for null. This means cp's own pieces
    /// and floor pieces, plus rewritten copies of those on its primary and secondary points. A new
    /// copy is made on every call.
    /// </summary>
    private static List<ConstructionPieceBase> GetPieces(ConnectionPoint cp)
    {
        if (cp == null) return new List<ConstructionPieceBase>();

        List<ConstructionPieceBase> pieces = new List<ConstructionPieceBase>();
        foreach (ConstructionPiece piece in cp.pieces)
        {
            pieces.Add(piece);
        }
        pieces.AddRange(cp.innerBuildingPieces);

        if (cp.primaryPoint != null)
        {
            foreach (ConstructionPiece piece in cp.primaryPoint.pieces)
            {
                pieces.Add(GetReplacedPiece(cp, piece));
            }
            foreach (ConstructionPieceBase piece in cp.primaryPoint.innerBuildingPieces)
            {
                pieces.Add(GetReplacedPiece(cp, piece));
            }
        }
        foreach (ConnectionPoint point in cp.secondaryPoints)
        {
            foreach (ConstructionPiece piece in point.pieces)
            {
                pieces.Add(GetReplacedPiece(cp, piece));
            }
            foreach (ConstructionPieceBase piece in point.innerBuildingPieces)
            {
                pieces.Add(GetReplacedPiece(cp, piece));
            }
        }

        return pieces;
    }
}
