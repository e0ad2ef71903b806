/*
 * Provides an editor panel that combines a chain of mesh objects with boolean operations into one
 * new mesh object. The user fills a list of at least two operand slots, each with an operation,
 * kept the same length as the operand list. On Execute, the first usable operand becomes a BSP
 * once, and each later operand is converted and merged into it by intersect, subtract or union.
 * The result is then flattened through ToTriangleList callbacks into vertex, UV and per-material
 * index lists, which become the submeshes of a new GameObject whose material array is built in the
 * same order.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ClipperLib;
using UnityEditor;

namespace GameDrawEditor
{
	/// <summary>
	/// Holds the editor state between repaints; drawGUI is the entry point, and it reaches
	/// drawBooleanOperations through drawGUIWindow.
	/// </summary>
	public class BooleanEditor
	{
		public Transform obj1;
		/// <summary>
		/// Operand slots; operations[i] decides how operands[i + 1] is merged into the running
		/// result, so both lists are always resized together.
		/// </summary>
		public List<Transform> operands;
		public List<BooleanType> operations;
		public Transform obj2;

		/// <summary>
		/// Number of slots, raised to 2 whenever an edit sets it lower.
		/// </summary>
		public int count = 2;
		
		/// <summary>
		/// When true, operations[0] is copied into every other slot on each repaint.
		/// </summary>
		public bool ApplyFirst = true;

		public GUIContent content;
		private GUIStyle style;


		bool toggle = true;
		Vector2 scrollPos = Vector2.zero;

		/// <summary>
		/// Builds the warning style once, on the first call, then draws the panel only while the
		/// foldout is open.
		/// </summary>
		public void drawGUI()
		{
			if (style == null)
			{
				style = new GUIStyle();
				style.normal.textColor = Color.yellow;
				style.fontStyle = FontStyle.Bold;
				style.wordWrap = true;
			}

			toggle = EditorGUILayout.Foldout(toggle, "Boolean Operations");

			if (toggle)
			{
				drawGUIWindow();
			}
		}

		/// <summary>
		/// Name given to both the result GameObject and its mesh.
		/// </summary>
		string name = "Result";
		public void drawGUIWindow()
		{
			GUILayout.BeginHorizontal();
			GUILayout.Box(content);

			GUILayout.TextArea("Note that boolean operations might crash on some objects especially complex ones as it is still in early stage please save your work befor attempting a boolean operation",style);
			GUILayout.EndHorizontal();
			drawBooleanOperations();
		}

		public void drawBooleanOperations()
		{


			EditorGUIUtility.LookLikeControls();
			// The lists are created on first draw with count slots, each holding no operand and a
			// Union operation.
			if (operands == null || operations == null)
			{
				operands = new List<Transform>();
				operations = new List<BooleanType>();
				for (int i = 0; i < count; i++)
				{
					operands.Add(null);
					operations.Add(BooleanType.Union);
				}
			}


			GUILayout.Space(10);
			name = EditorGUILayout.TextField("Name", name);
			ApplyFirst = EditorGUILayout.Toggle("Apply First to all", ApplyFirst);

			int newcount = EditorGUILayout.IntField("Count", count);
			if (newcount != count)
			{
				count = newcount;

				if (count < 2)
				{
					count = 2;
				}
				// Example: going from 4 to 2 gives dif = 2, so the last two entries of both lists
				// are removed; going from 3 to 5 gives dif = -2, so two empty slots defaulting to
				// Union are added.
				int dif = operands.Count - count;
				if (dif > 0)
				{
					operands.RemoveRange(operands.Count - dif, dif);
					operations.RemoveRange(operations.Count - dif, dif);
				}
				else if (dif < 0)
				{
					for (int i = 0; i < Mathf.Abs(dif); i++)
					{
						operands.Add(null);
						operations.Add(BooleanType.Union);
					}
				}

			}

			GUILayout.Space(10);

			scrollPos = EditorGUILayout.BeginScrollView(scrollPos);
			for (int i = 0; i < operands.Count; i++)
			{
				operands[i] = EditorGUILayout.ObjectField("operand (" + i + ")", operands[i], typeof(Transform)) as Transform;

				// The last slot shows no operation in per-slot mode, because operation i - 1 is
				// the one applied when operand i is merged.
				if (i != operands.Count - 1 && ApplyFirst == false)
				{
					operations[i] = (BooleanType)EditorGUILayout.EnumPopup("Operation", operations[i]);
				}
				else if (ApplyFirst)
				{
					if (i == 0)
					{
						operations[i] = (BooleanType)EditorGUILayout.EnumPopup("Operation", operations[i]);
					}
					else
					{
						operations[i] = operations[0];
					}
				}
			}
			EditorGUILayout.EndScrollView();

			if (GUILayout.Button("Execute"))
			{
				DateTime date = DateTime.Now;
				BSP firstVersion = null;

				int materialID = 0;

				List<Material> mats = new List<Material>();

				// Consecutive pairs are walked, but only the first valid pair creates the running
				// BSP. Later pairs merge operand i into that result. For example, A, B, C with
				// Subtract then Union give (A − B) ∪ C. A pair is skipped if either side lacks a
				// transform, MeshFilter or shared mesh.
				for (int i = 1; i < operands.Count; i++)
				{
					if (operands[i] != null && operands[i - 1] != null)
					{
						MeshFilter mf = operands[i - 1].GetComponent<MeshFilter>();
						MeshFilter mf2 = operands[i].GetComponent<MeshFilter>();

						if (mf != null&& mf2 != null && mf.sharedMesh != null && mf2.sharedMesh != null)
						{

							if (firstVersion == null)
							{
								firstVersion = BSP.fromMesh(mf.sharedMesh, operands[i-1],i-1,0);
								mats.AddRange(operands[i - 1].GetComponent<Renderer>().sharedMaterials);
							}
							// Material IDs are offset by the material count of the earlier
							// operands taken in. For example, if the first object has 2 materials
							// and the second has 3, the second starts at ID 2 and a third object
							// starts at 5.
							materialID = mats.Count;
							BSP secondVersion = BSP.fromMesh(mf2.sharedMesh, operands[i],i,materialID);
							mats.AddRange(operands[i].GetComponent<Renderer>().sharedMaterials);
							// Only these three operation values change the result; any other value
							// leaves it as it was.
							if (operations[i - 1] == BooleanType.Intersection)
							{
								firstVersion.Intersect(secondVersion);
							}
							else if (operations[i - 1] == BooleanType.Subtract)
							{
								firstVersion.Subtract(secondVersion);
							}
							else if (operations[i - 1] == BooleanType.Union)
							{
								firstVersion.Union(secondVersion);
							}
						}
					}
				}


				// A result object is built only if at least one pair could be merged.
				if (firstVersion != null)
				{

					GameObject go = new GameObject(name, new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) });
					MeshFilter resultFilter = go.GetComponent<MeshFilter>();

					resultFilter.sharedMesh = new Mesh();
					if (name == "")
						name = "Result";

					resultFilter.sharedMesh.name = name;

					List<Vector3> vertices = new List<Vector3>();
					List<Vector2> uvs = new List<Vector2>();

					// Material IDs index this array directly, one slot per material taken in.
					List<int>[] submeshes = new List<int>[mats.Count];

					// The first callback builds a vertex record from position, UV, object index
					// and material ID. The second appends it and returns its new index. The third
					// files each triangle's three indices under that triangle's material ID.
					firstVersion.ToTriangleList(
						(p, n, o, m) => { return new PostionUVPair(new Vector3(p.x, p.y, p.z), n,o,m); },
						(v) =>
						{
							vertices.Add(v.position);
							uvs.Add(v.uv);
							return vertices.Count - 1;
						}
						, (a, b, c,info) =>
						{
							if (submeshes[info.materialID] == null)
							{
								submeshes[info.materialID] = new List<int>();
							}
							submeshes[info.materialID].Add(a);
							submeshes[info.materialID].Add(b);
							submeshes[info.materialID].Add(c);
						}
					);

					resultFilter.sharedMesh.vertices = vertices.ToArray();

					Mesh mesh = resultFilter.sharedMesh;

                    // Non-empty lists are counted first because subMeshCount must be set before
                    // SetTriangles is given a submesh index.
                    int submeshCount = 0;
                    for (int i = 0; i < submeshes.Length; i++)
                    {
                        List<int> subm = submeshes[i];
                        if (subm != null && subm.Count > 0)
                        {
                            submeshCount ++;
                        }
                    }

                    // Submesh indices are compacted. For example, with 5 materials of which only
                    // IDs 1 and 3 got triangles, submesh 0 gets mats[1] and submesh 1 gets
                    // mats[3].
                    int submeshIndex = 0;
                    // Each kept submesh takes the material of its material ID.
                    List<Material> usedMats = new List<Material>();
                    resultFilter.sharedMesh.subMeshCount = submeshCount;
                    for (int i = 0; i < submeshes.Length; i++)
                    {
                        List<int> subm = submeshes[i];
                        if (subm != null && subm.Count > 0)
                        {
                            mesh.SetTriangles(subm.ToArray(), submeshIndex);
                            usedMats.Add(mats[i]);
                            submeshIndex++;
                        }
                    }

					resultFilter.sharedMesh.uv = uvs.ToArray();
					// Normals and bounds are recalculated only after vertices, triangles and UVs
					// are all in place.
					resultFilter.sharedMesh.RecalculateNormals();
					resultFilter.sharedMesh.RecalculateBounds();

					go.GetComponent<Renderer>().sharedMaterials = usedMats.ToArray();

					PivotManager.CenterObjectPivot(go);
					// Per-triangle UVs are generated from the finished mesh and stored as its
					// second UV set.
					Vector2[] uv2 = UnityEditor.Unwrapping.GeneratePerTriangleUV(mesh);
					MeshUtility.SetPerTriangleUV2(mesh, uv2);

					EditorGUIUtility.PingObject(go);

				}

				// Logs the time taken since Execute was pressed.
				Debug.Log(DateTime.Now - date);

			}
		}
	}

	/// <summary>
	/// Vertex record passed between the ToTriangleList callbacks; materialID picks the submesh and,
	/// through it, the material.
	/// </summary>
	public struct PostionUVPair
	{
		public Vector3 position;
		public Vector2 uv;
		public int objID;
		public int materialID;

		public PostionUVPair(Vector3 pos, Vector2 uv,int objID,int materialID)
		{
			position = pos;
			this.uv = uv;
			this.objID = objID;
			this.materialID = materialID;
		}
	}

	/// <summary>
	/// Carries an object index and a material ID alongside the i, i0 and i1 values.
	/// </summary>
	public class TriangleInfo
	{
		public int i;

		public int i0;
		public int i1;
		public int objID;

		public int materialID;

		public TriangleInfo(int i, int i0, int i1,int objID,int materialID)
		{
			this.i = i;
			this.i0 = i0;
			this.i1 = i1;
			this.objID = objID;
			this.materialID = materialID;
		}
	}

}
