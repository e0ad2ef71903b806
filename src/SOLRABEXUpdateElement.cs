/*
 * Rebuilds this object's mesh in the editor from a detail data asset. Setting the update flag
 * makes the next Update reuse or create the shared mesh and pass it to CreateMesh. CreateMesh
 * picks one of three builds by construction type: flat layers combined, one outline joined to its
 * extruded copy, or a base outline joined to each later layer. The 3D builds find each outline's
 * border edges with GetBoundingEdges and join paired borders with wall triangles from
 * triangulateBorder.
 */
using GameDraw;
using GameDrawEditor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs Update in edit mode too and requires a filter, renderer and collider; only the filter's
/// mesh is written here.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider))]
public class SOLRABEXUpdateElement : MonoBehaviour 
{
	public  SOLRABEXDetailData detailObj;
	/// <summary>
	/// Hidden flag polled by Update and cleared after the rebuild, so each time it is set gives one
	/// rebuild.
	/// </summary>
	[HideInInspector]
	public bool update = false;
	public bool mergeSubMeshes= false;

	void Update()
	{
		if(update)
		{
			// The shared mesh is edited in place, so any other object that uses the same mesh
			// changes too.
			Mesh objectMesh = GetComponent<MeshFilter>().sharedMesh;
			if(objectMesh == null)
				objectMesh = new Mesh();
			objectMesh.name = detailObj.name;
			GetComponent<MeshFilter>().sharedMesh = objectMesh;
			CreateMesh(detailObj,ref objectMesh);
			update = false;
		}
	}
	
	/// <summary>
	/// Writes the result into m; if the construction type matches none of the three cases, m is
	/// left as it was.
	/// </summary>
	public void CreateMesh(SOLRABEXDetailData obj,ref Mesh m)
	{
		if(obj.constructionType == SOLRABEXDetailData.ConstructionType.Layers2D)
		{
			List<Vector2> points = new List<Vector2>();
			ArrayList outline = new ArrayList();
			List<Mesh> meshes = new List<Mesh>();
			List<CombineInstance> combineInstances = new List<CombineInstance>();
			// A single layer is triangulated straight into m, so its applyTransitions transform is
			// not used.
			if(obj.layers.Count == 1)
			{
				Debug.Log("Normal Triangulation");
				outline = new ArrayList(obj.layers[0].points);
				MeshUtil.Triangulate(outline, ref m,false,false);
				return;
			}else{
				int count = 0;
				int count2 = 0;
				foreach(DetailDataLayer d in obj.layers)
				{
					Mesh newMesh = new Mesh();
					outline = new ArrayList(d.points.ToArray());
				
					MeshUtil.Triangulate(outline, ref newMesh,false,false);
				
					meshes.Add(newMesh);
					CombineInstance combineInstance = new CombineInstance();
					combineInstance.mesh = newMesh;
					// The result is this object's own mesh, so layers stay in its local space; a
					// layer with applyTransitions uses its own TRS instead.
					combineInstance.transform  = Matrix4x4.identity;
					count ++;
					if(d.applyTransitions)
					{
						combineInstance.transform = Matrix4x4.TRS(d.trnaslation,d.rotation,d.scale);
					}
					combineInstances.Add(combineInstance);
					count2++;
				}
				// With mergeSubMeshes true all layers end up in one submesh; with false each layer
				// keeps its own submesh.
				m.CombineMeshes(combineInstances.ToArray(),mergeSubMeshes);
			}
			return;
		}
		if(obj.constructionType == SOLRABEXDetailData.ConstructionType.Layers3D)
		{
			m.subMeshCount = 2;
			Mesh newMesh = new Mesh();
			// Only the first layer's outline is used; it is triangulated twice, once without and
			// once with extrudeAmount.
			ArrayList outline = new ArrayList(obj.layers[0].points.ToArray());
			MeshUtil.Triangulate(outline, ref newMesh, false, true);
			
			Mesh extruded = new Mesh();
			MeshUtil.Triangulate(outline, ref extruded, false, true, obj.extrudeAmount);
						
			// Vertices are concatenated with the flat ones first, so extruded triangle indices are
			// shifted by the flat vertex count: with 4 flat vertices, extruded index 0 becomes 4.
			Vector3[] vertices = new Vector3[newMesh.vertexCount + extruded.vertexCount];
			
			List<int> triangles = new List<int>();
			
			int counter = 0;
			foreach( Vector3 v in newMesh.vertices)
			{
				vertices[counter] = v;
				counter ++;
			}
			
			foreach( Vector3 v in extruded.vertices)
			{
				vertices[counter] = v;
				counter ++;
			}
			
			counter = 0;
			foreach( int triangleIndex in newMesh.triangles)
			{
				triangles.Add(triangleIndex);
				counter ++;
			}
			foreach( int triangleIndex in extruded.triangles)
			{
				triangles.Add(triangleIndex + newMesh.vertexCount);
				counter ++;
			}
			
			//Get and Triangulate Empty Edges
			BoundingEdge[] bEdges = GetBoundingEdges(newMesh.triangles);
			BoundingEdge[] bEdges2 = GetBoundingEdges(extruded.triangles);
		
			// triangulateBorder pairs edges by array index and adds the offset only to the second
			// list, which matches where the extruded vertices were placed.
			int[] triFaceTris = triangulateBorder(bEdges,bEdges2,newMesh.vertexCount);//triangulation
			triangles.AddRange(triFaceTris);
		
			// The old triangles are cleared and vertices assigned before triangles, so every index is
			// in range when each array is set.
			m.Clear();
			m.vertices = vertices;
			m.triangles = triangles.ToArray();
			m.RecalculateBounds();
			return;
		}
		if(obj.constructionType == SOLRABEXDetailData.ConstructionType.LayersMultiple2D3D)
		{
			m.subMeshCount = obj.layers.Count+ 1;
			Mesh newMesh = new Mesh();
			ArrayList outline = new ArrayList(obj.layers[0].points.ToArray());
			MeshUtil.Triangulate(outline, ref newMesh, false, true);
			
			List<Vector3> vertices = new List<Vector3>();
			List<int> triangles = new List<int>();
			int counter = 0;
			foreach( Vector3 v in newMesh.vertices)
			{vertices.Add(v);
				counter ++;
			}
			counter = 0;
			foreach( int triangleIndex in newMesh.triangles)
			{triangles.Add(triangleIndex);
				counter ++;
			}
		
			// bottomMesh is never reassigned in the loop, so each layer's walls join it to the
			// first layer's outline, whose vertices start at index 0.
			Mesh bottomMesh = newMesh;
			for(int i=1; i < obj.layers.Count; i++)
			{
				DetailDataLayer layer = obj.layers[i];
				Mesh layerMesh = new Mesh();
				outline = new ArrayList(obj.layers[i].points.ToArray());
				MeshUtil.Triangulate(outline, ref layerMesh, false, true, layer.height);
				// Each layer's vertices follow all earlier layers', so its indices shift by their count.
				int offset = vertices.Count;
				
				foreach( Vector3 v in layerMesh.vertices)
				{vertices.Add(v);
					counter ++;
				}
				
				foreach( int triangleIndex in layerMesh.triangles)
				{triangles.Add(triangleIndex+ offset);
					counter ++;
				}
				//Get and Triangulate Empty Edges
			BoundingEdge[] bEdges = GetBoundingEdges(bottomMesh.triangles);
			BoundingEdge[] bEdges2 = GetBoundingEdges(layerMesh.triangles);
		
			int[] triFaceTris = triangulateBorder(bEdges,bEdges2,offset);//triangulation
			// Outlines with different edge counts cannot be paired, so that layer gets no walls.
			if(triFaceTris != null) triangles.AddRange(triFaceTris);
			}
			
			m.Clear();
			m.vertices = vertices.ToArray();
			m.triangles = triangles.ToArray();
			m.RecalculateBounds();
		}
		
	}
	
	
	/// <summary>
	/// Finds the outline of a triangle list. Each triangle contributes its three edges, each
	/// counted under the key from BoundingEdge.GetHashCode, and edges whose key occurs only once
	/// are returned. For triangles (0,1,2) and (2,1,3), if (1,2) and (2,1) share a key, that inner
	/// edge is counted twice and the other four edges are kept.
	/// </summary>
	public BoundingEdge[] GetBoundingEdges(int[] selection)
	{
		List<BoundingEdge> edges = new List<BoundingEdge>();
		Dictionary<int ,BoundingEdge>  keep = new Dictionary<int, BoundingEdge>();
		// Indices are read in groups of three as triangles, so the length must be a multiple of 3
		// or the last reads go past the end.
		for(int i=0; i < selection.Length; i+=3)
		{
			int hash1 = BoundingEdge.GetHashCode(selection[i],selection[i + 1]);
			if(keep.ContainsKey(hash1))
			{
				keep[hash1].count += 1;
			}else
			{
				keep.Add(hash1,new BoundingEdge(selection[i],selection[i + 1]));
			}


			int hash2 = BoundingEdge.GetHashCode(selection[i + 1],selection[i +2]);
			if(keep.ContainsKey(hash2))
			{
				keep[hash2].count += 1;
			}else
			{
				keep.Add(hash2,new BoundingEdge(selection[i + 1],selection[i +2]));
			}
			
			int hash3 = BoundingEdge.GetHashCode(selection[i +2],selection[i]);
			if(keep.ContainsKey(hash3))
			{
				keep[hash3].count += 1;
			}else
			{
				keep.Add(hash3,new BoundingEdge(selection[i +2],selection[i]));
			}
		}
		
		foreach(BoundingEdge e in keep.Values)
		{
			if(e.count == 1)
			{
				edges.Add(e);
			}
		}
		return edges.ToArray();
	}
	
	/// <summary>
	/// Two triangles per edge pair form a quad between the lists; e.g. edges (0,1) and (0,1) with
	/// offset 4 give (0,1,5) and (5,4,0). Returns null when the lengths differ.
	/// </summary>
	public int[] triangulateBorder(BoundingEdge[] list1, BoundingEdge[] list2,int offset)
	{
		if(list1.Length != list2.Length)
		{
			return null;
		}
		List<int> outputTriangles = new List<int>();
		// Each edge pair adds 6 indices, so n pairs give 2n triangles.
		for(int i = 0; i < list1.Length; i ++)
		{
			BoundingEdge bEdge1 = list1[i];
			BoundingEdge bEdge2 = list2[i];
			
			outputTriangles.Add(bEdge1.p1);
			outputTriangles.Add(bEdge1.p2);
			outputTriangles.Add(bEdge2.p2 + offset);
			
			outputTriangles.Add(bEdge2.p2 + offset);
			outputTriangles.Add(bEdge2.p1 + offset);
			outputTriangles.Add(bEdge1.p1);
		}
		return outputTriangles.ToArray();
	}
}
