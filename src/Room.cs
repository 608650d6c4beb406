/*
 * Builds and maintains a filled backdrop mesh for one closed loop of connection points, and
 * removes it once that loop no longer holds. Init runs once, after points, walls, solveDirection
 * and buildingMat are assigned. It centres the object on the points, picks a material and depth,
 * and builds a mesh from a triangulated inner fill plus a shaded bevel strip along the outline.
 * After that, FixedUpdate keeps the object centred on the points and turned with its first wall.
 * It destroys the room when the walls list shrinks, a point goes missing, or the centre jumps too
 * far in one step.
 */
using System.Collections.Generic;
using UnityEngine;

public class Room : GameViewBehaviour
{
    /// <summary>
    /// Outline in walk order. Init treats it as cyclic, so the last point joins back to the first.
    /// </summary>
    public ConnectionPoint[] points;
    private Vector2[] pointInitPositions;
    private MeshFilter filter;
    public Material buildingMat;
    public List<ConstructionPieceBase> walls = new List<ConstructionPieceBase>();
    /// <summary>
    /// Either 1 or -1. It sets which side of the outline the bevel's inner edge is pushed to, and
    /// whether the bevel lists are reversed before the quads are built.
    /// </summary>
    public int solveDirection;
    /// <summary>
    /// Init sets this to 1 or 2, because integer Random.Range excludes its upper bound. The room
    /// runs its checks only on ticks divisible by this value.
    /// </summary>
    private int tickModulo;

    /// <summary>
    /// Shared by every Room; FixedUpdate explains how it advances.
    /// </summary>
    private static int tick;
    private int lastTickCount;

    /// <summary>
    /// Stays -1 until the first checked tick records the wall count to compare against.
    /// </summary>
    private int startWallCount = -1;
    /// <summary>
    /// Plain result of a room search: the outline points, the walls walked and the direction that
    /// produced them.
    /// </summary>
    public class RoomModel
    {
        public int solveDirection;
        public List<ConnectionPoint> points = new List<ConnectionPoint>();
        public List<ConstructionPieceBase> walls = new List<ConstructionPieceBase>();
    }

    private float initialRotation;
    /// <summary>
    /// Distance in world units from the outline to the inner edge of the bevel strip.
    /// </summary>
    private float shadowBevelAmount = 1.5f;

    private Color innerVertexColor = new Color(0.8f, 0.8f, 0.8f, 1);
    private Color outerVertexColor = new Color(0.43f, 0.43f, 0.43f, 1);

    public void Init()
    {
        PositionByCenter();

        int layerMask = 1 << LayerMask.NameToLayer("Rooms");
        float maxX = float.NegativeInfinity;
        float minX = float.PositiveInfinity;
        float maxY = float.NegativeInfinity;
        float minY = float.PositiveInfinity;
        int count = 0;
        pointInitPositions = new Vector2[points.Length];
        Vector3 middle = new Vector3();
        // pointInitPositions stores offsets from the room centre, and count advances only for
        // non-null points.
        foreach (ConnectionPoint cp in points)
        {
            if (cp != null)
            {
                pointInitPositions[count] = cp.transform.position - transform.position;
                count++;
                maxX = Mathf.Max(cp.transform.position.x, maxX);
                minX = Mathf.Min(cp.transform.position.x, minX);
                maxY = Mathf.Max(cp.transform.position.y, maxY);
                minY = Mathf.Min(cp.transform.position.y, minY);
                middle += cp.transform.position;
            }
        }
        middle /= points.Length;

        foreach (ConnectionPoint cp in points)
        {
            foreach (ConnectionPoint cp2 in points)
            {
                if (cp2 != cp && cp2 != null)
                {
                    // Tests the centroid of the triangle formed by two outline points and the
                    // middle. If any such centroid overlaps a collider on the Rooms layer, the
                    // room is pushed back to z 4.3 and given buildingMat. That works only because
                    // the MeshRenderer is added before Init.
                    if (Physics2D.OverlapPoint((cp.transform.position + cp2.transform.position + middle) / 3, layerMask))
                    {
                        var p = transform.position;
                        p.z = 4.3f;
                        transform.position = p;
                        GetComponent<MeshRenderer>().material = buildingMat;
                    }
                }
            }
        }

        List<Vector2> outerVertices = new List<Vector2>();
        List<Vector2> innerVertices = new List<Vector2>();
        List<Color> colors = new List<Color>();

        for (int i = 0; i < points.Length; i++)
        {
            ConnectionPoint point = points[i];
            ConnectionPoint beforePoint = i > 0 ? points[i - 1] : points[points.Length - 1];
            ConnectionPoint afterPoint = (i < points.Length - 1) ? points[i + 1] : points[0];

            Vector2 beforeDirection = (beforePoint.transform.position - transform.position);
            Vector2 afterDirection = (afterPoint.transform.position - transform.position);
            Vector2 pointWorldDirection = (point.transform.position - transform.position);

            // Get up vector
            Vector2 beforeNormalized = (pointWorldDirection - beforeDirection).normalized;
            Vector2 afterNormalized = (afterDirection - pointWorldDirection).normalized;
            // The average of the incoming and outgoing edge directions gives the tangent at this
            // corner. Example: incoming (1,0) and outgoing (0,1) give about (0.707,0.707).
            Vector2 upVector = (afterNormalized * 0.5f + beforeNormalized * 0.5f).normalized;

            // Get right vector
            Vector2 rotatedUpVector = new Vector2(upVector.y, -upVector.x);
            // Mapping (x,y) to (y,-x) turns the tangent 90 degrees clockwise. Example:
            // (0.707,0.707) becomes (0.707,-0.707), and with solveDirection 1 and a bevel of 1.5
            // the inner vertex moves by about (1.06,-1.06).
            innerVertices.Add(pointWorldDirection + rotatedUpVector * solveDirection * shadowBevelAmount);
            outerVertices.Add(pointWorldDirection);
        }

        // Create inner level
        var fillVertices = new List<Vector2>();
        fillVertices.AddRange(innerVertices);
        // Color it up
        for (int i = 0; i < fillVertices.Count; i++)
        {
            colors.Add(innerVertexColor);
        }

        // The fill uses only the inner vertices, at indices 0 to n-1, so the bevel vertices added
        // below start at index n.
        var triangulator = new Triangulator(fillVertices.ToArray());
        List<int> triangles = new List<int>();
        triangles.AddRange(triangulator.Triangulate());

        // Bevels only
        if (solveDirection == -1)
        {
            // Reversing both lists for solveDirection -1 swaps the order of each quad's edges,
            // which reverses the winding of the bevel triangles.
            innerVertices.Reverse();
            outerVertices.Reverse();
        }
        // Repeating the first vertex closes the loop, so the loop below builds one quad per edge,
        // including the edge from the last point back to the first.
        innerVertices.Add(innerVertices[0]);
        outerVertices.Add(outerVertices[0]);

        for (int i = 0; i < innerVertices.Count - 1; i++)
        {
            var idxOffset = fillVertices.Count;
            fillVertices.Add(innerVertices[i]);
            fillVertices.Add(innerVertices[i + 1]);
            fillVertices.Add(outerVertices[i]);
            fillVertices.Add(outerVertices[i + 1]);

            colors.Add(innerVertexColor);
            colors.Add(innerVertexColor);
            colors.Add(outerVertexColor);
            colors.Add(outerVertexColor);

            // Splits each quad along its shorter diagonal. The local indices are 0 and 1 for inner
            // i and i+1, and 2 and 3 for outer i and i+1. When diagSwitch is false the split runs
            // 0 to 3, otherwise 2 to 1.
            bool diagSwitch = Vector2.Distance(innerVertices[i], outerVertices[i + 1]) > Vector2.Distance(outerVertices[i], innerVertices[i + 1]);

            if (!diagSwitch)
            {
                triangles.Add(idxOffset + 0);
                triangles.Add(idxOffset + 2);
                triangles.Add(idxOffset + 3);
                triangles.Add(idxOffset + 3);
                triangles.Add(idxOffset + 1);
                triangles.Add(idxOffset + 0);
            }
            else
            {
                // Triangles
                triangles.Add(idxOffset + 2);
                triangles.Add(idxOffset + 1);
                triangles.Add(idxOffset + 0);
                triangles.Add(idxOffset + 2);
                triangles.Add(idxOffset + 3);
                triangles.Add(idxOffset + 1);

            }
        }

        Vector3[] vertices = new Vector3[fillVertices.Count];
        Vector2[] uv = new Vector2[fillVertices.Count];

        // UVs are vertex positions plus one random shift per room, in [-2,2] on each axis, so
        // rooms sharing a material sample different parts of its texture.
        Vector2 randomOffset = new Vector2(Random.Range(-2.0f, 2.0f), Random.Range(-2.0f, 2.0f));

        for (int i = 0; i < fillVertices.Count; i++)
        {
            vertices[i] = new Vector3(fillVertices[i].x, fillVertices[i].y, 0);
            uv[i] = fillVertices[i] + randomOffset;
        }

        Mesh mesh = new Mesh();

        mesh.vertices = vertices;
        mesh.triangles = triangles.ToArray();
        mesh.colors = colors.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.uv = uv;

        // Each call adds another MeshFilter; RoomSolver.CreateRoomGraphics calls Init once per
        // room.
        filter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        filter.mesh = mesh;

        tickModulo = Random.Range(1, 3);
        // walls[0] must be a ConstructionPiece, or the as-cast gives null and this line throws.
        // RoomSolver puts the starting ConstructionPiece first. Rotation is measured relative to
        // this angle from now on.
        initialRotation = (walls[0] as ConstructionPiece).transform.eulerAngles.z;
    }

    void FixedUpdate()
    {
        // The first room to run in a physics step finds tick equal to its own lastTickCount and
        // increments it; later rooms in that step only record the new value. So the shared tick
        // rises once per step, even when only one room is left.
        if(tick == lastTickCount){
            tick++;
        }

        lastTickCount = tick;
        // Rooms with modulo 1 check every step, and rooms with modulo 2 check every other step.
        if(tick % tickModulo == 0){

            // Set start wall count back
            if(startWallCount == -1)
            {
                startWallCount = walls.Count;
            }

            // This room is not valid anymore
            if(walls.Count == 0 || walls.Count < startWallCount)
            {
                DestroyRoom();
            }
            else
            {
                /**
                 * If our points are being dragged and are ending up invalid, stop the physics!
                 */
                if(!TogglePhysics.GetSingleton().defaultPhysicsEnabled || !PositionByCenter())
                {
                    return;
                }

                // Example: a wall that started at 30 degrees and is now at 45 turns the room to 15
                // degrees.
                var newRotation = (walls[0] as ConstructionPiece).transform.eulerAngles.z;
                var euler = transform.eulerAngles;
                euler.z = newRotation - initialRotation;
                transform.eulerAngles = euler;
            }
        }
    }

    protected new void OnDestroy()
    {
        base.OnDestroy();
    }

    private void DestroyRoom()
    {

        // Spawns the destroy effect at the room's position before the object goes away.
        BroadcastToAllGameObjectsWithInterface<ISpawnEffectHandler>((x, y) => x.SpawnEffect(EffectManager.EffectType.BackdropDestroy, transform.position, 1, 0));
        Destroy(gameObject);
    }

    #region Positioning

    /// <summary>
    /// Moves the room to the average of its points, keeping its z. It returns false and destroys
    /// the room if any point is null, or if the centre moved more than 3 times Time.deltaTime since
    /// the last call. Inside FixedUpdate that is the fixed step, so a step of 0.02 allows 0.06
    /// units.
    /// </summary>
    private bool PositionByCenter()
    {
        Vector3 center = Vector3.zero;

        foreach(ConnectionPoint cp in points){
            if (cp == null)
            {
                DestroyRoom();
                return false;
            }
            center += cp.transform.position;
        }
        center /= points.Length;
        center.z = transform.position.z;
        transform.position = center;
        if (lastPos != null && (Vector2.Distance((Vector2)lastPos, transform.position) > 3 * Time.deltaTime))
        {
            DestroyRoom();
            return false;
        }
        lastPos = transform.position;
        return true;
    }
    /// <summary>
    /// Null until the first successful positioning, so that first call never fails the distance
    /// check.
    /// </summary>
    Vector2? lastPos;
    #endregion
}
