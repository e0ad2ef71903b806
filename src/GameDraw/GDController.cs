using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// The editing state of one scene object: its mesh variants ([0] is the Original), the working
	/// mesh shown on the object, its topology, selection, undo snapshots and panel settings.
	/// </summary>
	[Serializable]
	public class GDController
	{
		public Mesh mesh;
		public List<Mesh> meshes = new List<Mesh>();
		public int selectedMesh;
		public Mesh original;

		public MeshFilter referencedFilter;
		public GameObject referencedGO;
		public MeshCollider referencedCollider;
		public SkinnedMeshRenderer referencedRenderer;
		public Renderer objectRenderer;

		public MeshSelection selection;
		public GDMesh _gdmesh;
		public bool built;
		public bool disabled;
		public bool locked;
		public bool useQuads;
		public Space space = Space.World;

		public Mesh workingMesh;
		public DecimatedMeshBuffer decimatedMesh = new DecimatedMeshBuffer();
		public CharacterCustomizer characterCustomizer = new CharacterCustomizer();
		public List<GDBuffer> buffers = new List<GDBuffer>();
		public GUIBuffer gui = new GUIBuffer();

		const int maxBuffers = 20;

		public Mesh referencedMesh { get { return original; } }
		public Renderer renderer { get { return objectRenderer; } }
		public Transform transform { get { return referencedGO.transform; } }
		public bool isSkinned { get { return referencedRenderer != null; } }
		public GDBuffer buffer { get { return buffers[buffers.Count - 1]; } }

		public GDMesh GDMesh
		{
			get
			{
				if (_gdmesh == null)
					_gdmesh = Build(isSkinned, mesh, null);
				return _gdmesh;
			}
		}

		public GDController(GameObject go, GDManager manager)
		{
			Setup(go, manager);
		}

		/// <summary>
		/// Takes the references from the object again. A mesh put on the object from outside
		/// (an import, a rebuilt asset) becomes a new variant and is selected.
		/// </summary>
		public void Setup(GameObject go, GDManager manager)
		{
			referencedGO = go;
			referencedFilter = go.GetComponent<MeshFilter>();
			referencedRenderer = go.GetComponent<SkinnedMeshRenderer>();
			objectRenderer = go.GetComponent<Renderer>();
			Mesh shown = ShownMesh;
			if (original == null)
			{
				original = shown;
				meshes.Clear();
				meshes.Add(original);
				selectedMesh = 0;
				mesh = original;
			}
			else if (shown != null && !meshes.Contains(shown))
			{
				meshes.Add(shown);
				selectedMesh = meshes.Count - 1;
				mesh = shown;
			}
			referencedCollider = manager.GetComponent<MeshCollider>();
			if (selection == null)
				selection = new MeshSelection(mesh);
			_gdmesh = null;
			built = false;
		}

		Mesh ShownMesh
		{
			get
			{
				if (referencedRenderer != null) return referencedRenderer.sharedMesh;
				return referencedFilter.sharedMesh;
			}
			set
			{
				if (referencedRenderer != null) referencedRenderer.sharedMesh = value;
				else referencedFilter.sharedMesh = value;
			}
		}

		/// <summary>
		/// When not built, or when meshes[selectedMesh] is not the mesh in use: makes sure it exists
		/// (a copy of the current mesh is added for a new slot), shows it on the object and builds
		/// its topology.
		/// </summary>
		public void CheckAndBuild(bool force = false)
		{
			if (built && !force && selectedMesh < meshes.Count && meshes[selectedMesh] == mesh) return;
			Mesh shown = ShownMesh;
			if (shown != null && shown != mesh && !meshes.Contains(shown))
			{
				meshes.Add(shown);
				selectedMesh = meshes.Count - 1;
			}
			while (meshes.Count <= selectedMesh)
				meshes.Add(MeshUtil.CloneMesh(mesh));
			mesh = meshes[selectedMesh];
			ShownMesh = mesh;
			_gdmesh = Build(isSkinned, mesh, _gdmesh);
			UpdateCollider();
			built = true;
		}

		public GDMesh Build(bool skinned, Mesh mesh, GDMesh gdmesh)
		{
			if (gdmesh == null) gdmesh = new GDMesh();
			gdmesh.Build(mesh);
			return gdmesh;
		}

		/// <summary>
		/// The undo snapshot taken before each edit: a copy of the selection.
		/// </summary>
		public void UpdateBuffer()
		{
			buffers.Add(new GDBuffer(new MeshSelection(selection)));
			if (buffers.Count > maxBuffers) buffers.RemoveAt(0);
		}

		/// <summary>
		/// The picking collider (on the manager's hidden object) takes the current mesh and the
		/// object's placement.
		/// </summary>
		public void UpdateCollider()
		{
			Transform t = referencedCollider.transform;
			t.position = transform.position;
			t.rotation = transform.rotation;
			t.localScale = transform.lossyScale;
			referencedCollider.sharedMesh = null;
			referencedCollider.sharedMesh = mesh;
		}
	}

	[Serializable]
	public class GDBuffer
	{
		public MeshSelection selection;

		public GDBuffer(MeshSelection selection)
		{
			this.selection = selection;
		}
	}
}
