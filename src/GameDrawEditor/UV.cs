/*
 * Static UV tools that act on the active controller's selection. RetrieveSelection turns the
 * current selection mode into mesh vertex indices; an empty result means every vertex is affected.
 * Rotate, translate and scale start from UVUntransformed when it covers every vertex, so repeated
 * calls during one drag do not build on each other. The planar, cubic and spherical tools compute
 * UVs from vertex positions. Each tool writes the whole array back to mesh.uv.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Linq;
using GameDraw;


namespace GameDrawEditor
{
	/// <summary>
	/// Serializable so Unity can store it in a serialized field; selected starts at the first
	/// texture.
	/// </summary>
	[Serializable]
	public class TextureList
	{
		public List<Texture2D> textures;

		public int selected = 0;

		public TextureList ()
		{
			textures = new List<Texture2D>();
		}
	}

	public class UV {

		/// <summary>
		/// Tool settings kept as statics, so they persist across calls and inspector redraws.
		/// </summary>
		public static Vector3 angles = Vector3.zero;
		public static Vector2 scale = Vector2.one;
		public static Vector2 position = Vector2.zero;
		public static int multi = -1;
		public static float radius = 1f;
		public static Vector3 box = Vector3.one;
		public static float sensitivity = 0.01f;
		public static bool instantChange= true;

		/// <summary>
		/// Base UV set for the transform tools, used only when it has at least one entry per mesh
		/// vertex.
		/// </summary>
		public static Vector2[] UVUntransformed;

		public static void InitValues(GDController controller=null){

		}
		/// <summary>
		/// Expands the current selection mode into mesh vertex indices, including every related
		/// copy. Each index is listed once, even where selected faces share a vertex, so no UV is
		/// transformed twice.
		/// </summary>
		private  static  List<int> RetrieveSelection()
		{
			List<int> indices=new List<int>();
			
			// Every mode maps its selected items to hash codes and expands them through
			// relatedVertices into mesh indices.
			if(GDManager.activeController.selection.selectionType==MeshSelection.SelectionType.Vertex)
			{
				foreach(int index in GDManager.activeController.selection.selectedVertices)
				{
					foreach(int v  in GDManager.activeController.GDMesh.relatedVertices[index].buffer)
					{
						indices.Add(v);
					}
					
				}
			}
			else if(GDManager.activeController.selection.selectionType==MeshSelection.SelectionType.Edge)
			{
				
				// Each selected edge contributes both of its end vertices.
				foreach(int id in GDManager.activeController.selection.selectedEdges)
				{
					
					GDMesh.Vertex p1 = GDManager.activeController.GDMesh.Edges[id].Vertex0;
					GDMesh.Vertex p2 = GDManager.activeController.GDMesh.Edges[id].Vertex1;
					
					
					foreach(int v  in GDManager.activeController.GDMesh.relatedVertices[p1.Traits.hashCode].buffer)
					{
						indices.Add(v);
					}
					
					
					foreach(int v  in GDManager.activeController.GDMesh.relatedVertices[p2.Traits.hashCode].buffer)
					{
						indices.Add(v);
					}
					
				}
				
				
			}
			else if(GDManager.activeController.selection.selectionType==MeshSelection.SelectionType.Face)
			{
				foreach(int id in GDManager.activeController.selection.selectedTriangles)
				{
					
					GDMesh.Face face = GDManager.activeController.GDMesh.faces[id];
					
					foreach(GDMesh.Vertex v in face.Vertices)
					{
						foreach(int v2  in GDManager.activeController.GDMesh.relatedVertices[v.Traits.hashCode].buffer)
						{
							indices.Add(v2);
						}
					}
					
				}
			}
			else if(GDManager.activeController.selection.selectionType==MeshSelection.SelectionType.Element)
			{
				
				foreach(int id in GDManager.activeController.selection.selectedElements)
				{
					
					GDMesh.Element element = GDManager.activeController.GDMesh.elements[id];
					foreach(GDMesh.Face face in element.Faces)
					{
						foreach(GDMesh.Vertex v in face.Vertices)
						{
							
							foreach(int v2  in GDManager.activeController.GDMesh.relatedVertices[v.Traits.hashCode].buffer)
							{
								indices.Add(v2);
							}
						}
					}
				}
			}

			return indices.Distinct().ToList();
		}
		/// <summary>
		/// Each UV is widened to a Vector3 with z = 0, rotated, then cut back to x and y. An Anglez
		/// of 90 turns (1,0) into about (0,1), while x and y angles tilt the point out of the
		/// plane, so only its projection is kept.
		/// </summary>
		public static void RotateUV(Mesh mesh,float Anglex,float Angley,float Anglez){


			var indices = RetrieveSelection ();

			Vector2[] uvs = mesh.uv;
			// A stored untransformed UV set takes priority, so the rotation is applied to that
			// base rather than accumulating onto the mesh's current UVs. It is copied, so the base
			// itself stays untouched for the next step of the same drag.
			if(UVUntransformed!=null&&UVUntransformed.Length>=mesh.vertexCount)
			{
				uvs=(Vector2[])UVUntransformed.Clone();
			}
			
			// A mesh without enough UVs starts from all-zero coordinates.
			if(uvs==null||uvs.Length<mesh.vertexCount)
			{
				uvs=new Vector2[mesh.vertexCount];
			}

			if (indices.Count == 0) {
				for(int i=0;i<uvs.Length;i++){
					Quaternion quat = Quaternion.Euler(Anglex,Angley,Anglez);
					uvs[i] =quat * uvs[i];
				}
			} else {
				for(int i=0;i < indices.Count;i++){
					Quaternion quat = Quaternion.Euler(Anglex,Angley,Anglez);

				uvs[indices[i]]=quat*uvs[indices[i]];
				}
			}


			mesh.uv = uvs;
		}

		public static void  TranslateUV(Mesh mesh,float posx, float posy){


			var indices = RetrieveSelection ();


			Vector2[] uvs = mesh.uv;

			if(uvs==null||uvs.Length<mesh.vertexCount)
			{
				uvs=new Vector2[mesh.vertexCount];
			}

			// This check comes after the size check. A stored base set therefore replaces uvs even
			// when mesh.uv was missing or short. It is copied, so the base stays untouched.
			if(UVUntransformed!=null&&UVUntransformed.Length>=mesh.vertexCount)
			{
				uvs=(Vector2[])UVUntransformed.Clone();
			}


			
			if (indices.Count == 0) {
				for(int i=0;i<uvs.Length;i++){
					// The offset is scaled by sensitivity, so posx = 10 with the default 0.01
					// moves u by 0.1.
					uvs[i] += new Vector2 (posx*sensitivity, posy*sensitivity);
				}
			} else {
				for(int i=0;i < indices.Count;i++){
					uvs[indices[i]] += new Vector2 (posx*sensitivity, posy*sensitivity);
				}
			}

			mesh.uv = uvs;
		}

		public static void  ScaleUV(Mesh mesh,float posx, float posy){

			var indices = RetrieveSelection ();


			Vector2[] uvs = mesh.uv;
			
			if(uvs==null||uvs.Length<mesh.vertexCount)
			{
				uvs=new Vector2[mesh.vertexCount];
			}
			
			// As in rotate and translate, the stored set is taken only when it covers every vertex.
			// Scale multiplies each component, so (2,1) doubles u only. It is copied, so the base
			// stays untouched.
			if(UVUntransformed!=null&&UVUntransformed.Length>=mesh.vertexCount)
			{
				uvs=(Vector2[])UVUntransformed.Clone();
			}

			if (indices.Count == 0) {
				for(int i=0;i<uvs.Length;i++){
					// Scale works in place because an array element is a variable; (2,1) doubles u
					// and leaves v unchanged.
					uvs[i].Scale(new Vector2(posx,posy));
				}
			} else {
				for(int i=0;i < indices.Count;i++){
					uvs[indices[i]].Scale(new Vector2(posx,posy));
				}
			}

			mesh.uv = uvs;
			
		}

		/// <summary>
		/// Projects from above, using x and z plus 0.5, so a unit-sized mesh centred on the origin
		/// spans 0 to 1, e.g. x = -0.5 gives u = 0.
		/// </summary>
		public static void MakePlanar(Mesh mesh){


			var indices = RetrieveSelection ();


			Vector2[] uvs = mesh.uv;
			
			if(uvs==null||uvs.Length<mesh.vertexCount)
			{
				uvs=new Vector2[mesh.vertexCount];
			}

			if (indices.Count == 0) {
				for(int i=0;i< mesh.vertices.Length;i++){
					uvs[i] = new Vector2 (mesh.vertices [i].x + 0.5f, mesh.vertices [i].z + 0.5f);
				}
			} else {
				for(int i=0;i < indices.Count;i++){
					uvs[indices[i]] = new Vector2 (mesh.vertices [indices[i]].x + 0.5f, mesh.vertices [indices[i]].z + 0.5f);
				}
			}

			mesh.uv = uvs;
		}



		/// <summary>
		/// Box-style projection chosen per triangle from its normal. A dot product above 0.5
		/// (within 60 degrees) with ±Y maps x,z, with ±X maps y,z, and otherwise y,x, each divided
		/// by the box size and offset by 0.5. A triangle touching any selected index is rewritten
		/// whole, and a vertex shared by several triangles keeps the projection from the last one.
		/// </summary>
		public static void MakeCubic(Mesh mesh,Vector3 box){
			

			var indices = RetrieveSelection ();

			
			Vector2[] uvs = mesh.uv;
			
			if(uvs==null||uvs.Length<mesh.vertexCount)
			{
				uvs=new Vector2[mesh.vertexCount];
			}

			int[] t = mesh.triangles;
			for(int i=0;i<t.Length;i+=3){
				
				if (indices.Count == 0||indices.Contains (t[i])||indices.Contains (t[i+1])||indices.Contains (t[i+2])) {
				
					Vector3 p0 = mesh.vertices[t[i]];
					Vector3 p1 = mesh.vertices[t[i+1]];
					Vector3 p2 = mesh.vertices[t[i+2]];
					// Both signs of each axis are tested, so the triangle's winding order does not
					// change which projection is picked.
					Vector3 normal = Vector3.Cross( p0-p2 ,p1 - p2).normalized;
					
					if(Vector3.Dot(Vector3.up,normal)>0.5 || Vector3.Dot(-Vector3.up,normal)>0.5){ //planar map
					uvs[t[i]]=new Vector2(p0.x/box.x+0.5f,p0.z/box.z+0.5f);
					uvs[t[i+1]]= new Vector2(p1.x/box.x+0.5f,p1.z/box.z+0.5f);
					uvs[t[i+2]]= new Vector2(p2.x/box.x+0.5f,p2.z/box.z+0.5f);
						
					}
					else if(Vector3.Dot(Vector3.right,normal)>0.5 || Vector3.Dot(Vector3.left,normal)>0.5){ //planar map
					uvs[t[i]]=new Vector2(p0.y/box.y+0.5f,p0.z/box.z+0.5f);
					uvs[t[i+1]]= new Vector2(p1.y/box.y+0.5f,p1.z/box.z+0.5f);
					uvs[t[i+2]]= new Vector2(p2.y/box.y+0.5f,p2.z/box.z+0.5f);
						
					}
					else{
					uvs[t[i]]=new Vector2(p0.y/box.y+0.5f,p0.x/box.x+0.5f);
					uvs[t[i+1]]= new Vector2(p1.y/box.y+0.5f,p1.x/box.x+0.5f);
					uvs[t[i+2]]= new Vector2(p2.y/box.y+0.5f,p2.x/box.x+0.5f);
						
					}
				}
				
			}
			mesh.uv = uvs;
			
		}

		/// <summary>
		/// u maps the angle atan2(z, x) from -π..π onto 0..1, and v maps acos(y / r) so y = r gives
		/// 0 and y = -r gives 1; the point (r, 0, 0) lands at (0.5, 0.5).
		/// </summary>
		public static void MakeSpherical(Mesh mesh,float r){

			var indices = RetrieveSelection ();

			Vector2[] uvs = mesh.uv;
			
			if(uvs==null||uvs.Length<mesh.vertexCount)
			{
				uvs=new Vector2[mesh.vertexCount];
			}


			if (indices.Count == 0) {
		
				for(int i=0;i< mesh.vertices.Length;i++){
					uvs[i] =new Vector2( Mathf.Atan2(mesh.vertices[i].z/r, mesh.vertices[i].x/r)/Mathf.PI/2+0.5f, Mathf.Acos(mesh.vertices[i].y/r)/Mathf.PI);
				}
			} else {
				for(int i=0;i < indices.Count;i++){
					uvs[indices[i]]=new Vector2( Mathf.Atan2(mesh.vertices[indices[i]].z/r, mesh.vertices[indices[i]].x/r)/Mathf.PI/2+0.5f, Mathf.Acos(mesh.vertices[indices[i]].y/r)/Mathf.PI);
				}
			}

			mesh.uv = uvs;
		}
	}
}
