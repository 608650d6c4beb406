/*
 * Merges all child skinned meshes into one skinned mesh on this object at start, with one atlas
 * texture and material. Bones and weights are concatenated with offset indices, UVs are remapped
 * into each mesh's atlas rect, and the source objects are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkinnedMeshCombiner : MonoBehaviour {

	// Use this for initialization

	void Start () {
	
		SkinnedMeshRenderer[] meshRenderers;
		List<Transform> bones = new List<Transform >();
		List<BoneWeight > boneWeights = new List<BoneWeight>();
		List<CombineInstance> combineInstances = new List<CombineInstance>();
		List<Texture2D> textures = new List<Texture2D>();
		int count = 0;
		meshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer meshRenderer in meshRenderers)
		{
			count += meshRenderer.sharedMesh.subMeshCount;
		}
		int[] sizes = new int[count];
		int boneOffset = 0;
		
		for (int i = 0; i < meshRenderers.Length; ++i)
		{
			SkinnedMeshRenderer smr = meshRenderers[i];
			BoneWeight[] meshBoneweight = smr.sharedMesh.boneWeights;
			
			foreach (BoneWeight bw in meshBoneweight)
			{
				BoneWeight bWeight = bw;
				
				// Shifts indices past the bones of earlier meshes; example: if the first mesh has
				// 3 bones, index 0 of the second mesh becomes 3.
				bWeight.boneIndex0 += boneOffset;
				bWeight.boneIndex1 += boneOffset;
				bWeight.boneIndex2 += boneOffset;
				bWeight.boneIndex3 += boneOffset;
				
				boneWeights.Add(bWeight);
			}
			
			boneOffset += smr.bones.Length;
			
			Transform[] meshBones = smr.bones;
			foreach (Transform bone in meshBones)
			{
				bones.Add(bone);
			}
			
			//add texture, a blank one where the material has none, so that each mesh keeps its own rect
			textures.Add( smr.material.mainTexture != null ? smr.GetComponent<Renderer>().material.mainTexture as Texture2D : new Texture2D(1, 1) );
			
			CombineInstance ci = new CombineInstance();
			ci.mesh = smr.sharedMesh;
			sizes[i] = ci.mesh.vertexCount;
			ci.transform = smr.transform.localToWorldMatrix;
			combineInstances.Add(ci);
			
			// Destroy is deferred to the end of the frame, so meshes and bones read in this loop
			// stay usable.
			Destroy(smr.gameObject);
		}
		
		List<Matrix4x4> bindposes = new List<Matrix4x4>();
		
		for (int i = 0; i < bones.Count; ++i)
		{
			bindposes.Add(bones[i].worldToLocalMatrix * transform.localToWorldMatrix);
		}
		
		SkinnedMeshRenderer r = gameObject.AddComponent<SkinnedMeshRenderer>();
		r.updateWhenOffscreen = true;
		r.sharedMesh = new Mesh();
		r.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, true);

		Texture2D atlas = new Texture2D (128, 128);
		// PackTextures returns one rect per texture, in input order and in 0 to 1 UV units.
		Rect[] packRect = atlas.PackTextures( textures.ToArray() , 0 );

		Vector2[] uvs = r.sharedMesh.uv;
		Vector2[] atlasUV = new Vector2[ uvs.Length ];

		int c=0;
		int j=0;
		for(int i=0; i<atlasUV.Length; i++ )
		{
			// Moves to the next mesh's rect once i passes that mesh's vertices; example: sizes 4
			// and 6 use rect 0 for vertices 0 to 3 and rect 1 for 4 to 9. Mathf.Lerp clamps, so
			// UVs outside 0 to 1 land on the rect edge.
			if( i >= sizes[j] + c ) {
				c += sizes[j];
				j++;
			}

			atlasUV[i].x =  Mathf.Lerp( packRect[j].xMin , packRect[j].xMax , uvs[i].x );
			atlasUV[i].y =  Mathf.Lerp( packRect[j].yMin , packRect[j].yMax , uvs[i].y );
		}

		Material material = new Material(Shader.Find("Diffuse"));
		material.mainTexture = atlas;
		r.sharedMesh.uv = atlasUV;

		r.sharedMaterial = material;
		
		r.bones = bones.ToArray();
		r.sharedMesh.boneWeights = boneWeights.ToArray();
		r.sharedMesh.bindposes = bindposes.ToArray();
		r.sharedMesh.RecalculateBounds();
	}
}
