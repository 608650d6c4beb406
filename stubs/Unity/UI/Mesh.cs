// Stand-in for the Unity engine: Mesh, MeshFilter, CombineInstance and BoneWeight (not the engine; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Mesh keeps its arrays privately and copies them on every get and set. CombineMeshes appends
    /// the vertices of each mesh that is not null and shifts its triangle indices by the number of
    /// vertices already gathered. For example, a second mesh's index 0 becomes 4 after a first mesh
    /// of 4 vertices.
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] verticesValue = new Vector3[0];
        int[] trianglesValue = new int[0];
        Vector2[] uvValue = new Vector2[0];
        Color[] colorsValue = new Color[0];
        BoneWeight[] boneWeightsValue = new BoneWeight[0];
        Matrix4x4[] bindposesValue = new Matrix4x4[0];

        // As Unity: the array properties hand out and take in copies.
        public Vector3[] vertices { get { return (Vector3[])verticesValue.Clone(); } set { verticesValue = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])trianglesValue.Clone(); } set { trianglesValue = (int[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvValue.Clone(); } set { uvValue = (Vector2[])value.Clone(); } }
        public Color[] colors { get { return (Color[])colorsValue.Clone(); } set { colorsValue = (Color[])value.Clone(); } }
        public BoneWeight[] boneWeights { get { return (BoneWeight[])boneWeightsValue.Clone(); } set { boneWeightsValue = (BoneWeight[])value.Clone(); } }
        public Matrix4x4[] bindposes { get { return (Matrix4x4[])bindposesValue.Clone(); } set { bindposesValue = (Matrix4x4[])value.Clone(); } }
        public int vertexCount { get { return verticesValue.Length; } }
        public int subMeshCount { get; set; } = 1;

        /// <summary>
        /// Empty here, while Unity computes the normals; this stub stores no normals at all.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }

        // Joins the meshes' vertices (moved by their matrices when asked), triangles and UVs.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var allVertices = new List<Vector3>();
            var allTriangles = new List<int>();
            var allUv = new List<Vector2>();
            foreach (CombineInstance instance in combine)
            {
                if (instance.mesh == null)
                    continue;
                int offset = allVertices.Count;
                foreach (Vector3 v in instance.mesh.verticesValue)
                    allVertices.Add(useMatrices ? instance.transform.MultiplyPoint(v) : v);
                foreach (int t in instance.mesh.trianglesValue)
                    allTriangles.Add(t + offset);
                allUv.AddRange(instance.mesh.uvValue);
            }
            verticesValue = allVertices.ToArray();
            trianglesValue = allTriangles.ToArray();
            uvValue = allUv.Count == allVertices.Count ? allUv.ToArray() : new Vector2[0];
            // Only the count changes here, and the triangles stay one list, whereas Unity gives
            // each instance its own submesh.
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
    }
}
