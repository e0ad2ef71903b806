using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameDrawEditor;

public class SOLRABEXAdd2DElement : MonoBehaviour
{
	public SOLRABEXDetailData detailObj;

	public void AddNewElement(Vector3 pos)
	{
		// The filter and the collider share one mesh instance; the collider takes the mesh's shape
		// when it is assigned, so it is assigned once the mesh is filled.
		GameObject obj = new GameObject("New",typeof(Transform),typeof(MeshFilter),typeof(MeshRenderer),typeof(MeshCollider));
		obj.transform.position = pos;
		Mesh mesh = new Mesh();
		obj.GetComponent<MeshFilter>().sharedMesh = mesh;
		CreateMesh(this.detailObj, ref mesh);
		obj.GetComponent<MeshCollider>().sharedMesh = mesh;
	}
	
	/// <summary>
	/// Layers2D gives one flat triangulation of the first layer's outline. Plane3D builds two
	/// triangulations of it, the second using extrudeAmount, and merges them with side walls
	/// joining their borders.
	/// </summary>
	public void CreateMesh(SOLRABEXDetailData obj, ref Mesh m)
	{
		if(obj.constructionType == SOLRABEXDetailData.ConstructionType.Layers2D)
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList(obj.layers[0].points.ToArray());
			GameDraw.MeshUtil.Triangulate(list,ref m,false,false);
		}
		else if(obj.constructionType == SOLRABEXDetailData.ConstructionType.Plane3D)
		{
			m.subMeshCount = 2;
			
			var capMesh = new UnityEngine.Mesh();
			var list = new System.Collections.ArrayList(obj.layers[0].points.ToArray());
			GameDraw.MeshUtil.Triangulate(list,ref capMesh,false,true);
			
			var extrudedMesh = new UnityEngine.Mesh();
			
			GameDraw.MeshUtil.Triangulate(list,ref extrudedMesh,false,true, obj.extrudeAmount);
			
			Vector3[] vertices = new Vector3[capMesh.vertexCount + extrudedMesh.vertexCount];
			List<int> triangles = new List<int>();
			
			int x = 0;
			
			foreach(Vector3 v in capMesh.vertices)
			{
				vertices[x] = v;
				x++;
			}
			foreach(Vector3 v in extrudedMesh.vertices)
			{
				vertices[x] = v;
				x++;
			}
			
			x = 0;
			foreach(int v in capMesh.triangles)
			{
				triangles.Add(v);
				x++;
			}
			
			foreach(int v in extrudedMesh.triangles)
			{
				// The second mesh's vertices come after the first, so its indices shift by the
				// first mesh's vertex count. With 10 vertices, its index 3 becomes 13.
				triangles.Add(v + capMesh.vertexCount);
				x++;
			}
			
			BoundingEdge[] edge1 = GetBoundingEdges(capMesh.triangles);
			BoundingEdge[] edge2 = GetBoundingEdges(extrudedMesh.triangles);
			// The walls pair the i-th border edge of each cap. If the border counts differ, this
			// returns null and AddRange throws.
			int[] triangulatedEdges = triangulateBorder(edge1, edge2, capMesh.vertexCount);
			
			triangles.AddRange(triangulatedEdges);
			
			m.vertices = vertices;
			m.triangles = triangles.ToArray();
			m.RecalculateBounds();
		}
	}
	
	/// <summary>
	/// Expects whole triangles, three indices each. Counts how often each ordered (p1, p2) edge key
	/// appears and keeps the edges seen only once.
	/// </summary>
	public BoundingEdge[] GetBoundingEdges(int[] selection)
	{
		List<BoundingEdge> ret = new List<BoundingEdge>();
		
		Dictionary<int, BoundingEdge> accessor = new Dictionary<int, BoundingEdge>();
		
		for(int i = 0; i < selection.Length; i+=3)
		{
			int hash1 = BoundingEdge.GetHashCode(selection[i], selection[i+1]);
			if(accessor.ContainsKey(hash1))
			{
				accessor[hash1].count += 1;
			} 
			else 
			{
				accessor.Add(hash1, new BoundingEdge(selection[i], selection[i+1]));
			}
			
			int hash2 = BoundingEdge.GetHashCode(selection[i+1], selection[i+2]);
			if(accessor.ContainsKey(hash2))
			{
				accessor[hash2].count += 1;
			} 
			else 
			{
				accessor.Add(hash2, new BoundingEdge(selection[i+1], selection[i+2]));
			}
			
			int hash3 = BoundingEdge.GetHashCode(selection[i+2], selection[i]);
			if(accessor.ContainsKey(hash3))
			{
				accessor[hash3].count += 1;
			} 
			else 
			{
				accessor.Add(hash3, new BoundingEdge(selection[i+2], selection[i]));
			}
		}
		
		foreach(BoundingEdge edge in accessor.Values)
		{
			if(edge.count == 1)
			{
				ret.Add(edge);
			}
		}
		
		return ret.ToArray();
	}
	
	public int[] triangulateBorder(BoundingEdge[] list1, BoundingEdge[] list2, int offset)
	{
		if(list1.Length != list2.Length)
		{
			return null;
		}
		
		List<int> ret = new List<int>();
		
		for(int i = 0; i < list1.Length; i++)
		{
			BoundingEdge edge1 = list1[i];
			BoundingEdge edge2 = list2[i];
			
			// Each pair of edges forms a quad as two triangles, (a1, a2, b2) and (b2, b1, a1),
			// with the second cap's indices shifted by offset.
			ret.Add(edge1.p1);
			ret.Add(edge1.p2);
			ret.Add(edge2.p2 + offset);
			ret.Add(edge2.p2 + offset);
			ret.Add(edge2.p1 + offset);
			ret.Add(edge1.p1);	
		}
		
		return ret.ToArray();
	}
}

public class BoundingEdge {
	public int p1;
	public int p2;
	
	/// <summary>
	/// Starts at 1 because the edge is created on its first use.
	/// </summary>
	public int count = 1;
	
	public BoundingEdge(int p1, int p2)
	{
		this.p1 = p1;
		this.p2 = p2;
	}
	
	/// <summary>
	/// The key packs both indices into 16 bits each (a mesh holds under 65536 vertices), so it is
	/// unique and order matters: (1,2) and (2,1) differ.
	/// </summary>
	public static int GetHashCode(int p1, int p2) {
		return (p1 << 16) | (p2 & 0xFFFF);
	}
	
	public override bool Equals (object obj) {
		// Any obj that is not a BoundingEdge makes p null, and the next line throws.
		BoundingEdge p = obj as BoundingEdge;
        return (p.p1 == this.p1 && p.p2 == this.p2);
    }
	
	public override int GetHashCode() 
	{
		return GetHashCode(p1, p2);
	}
}
