using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	// The editing state of one scene object: its mesh variants ([0] is the Original), the working
	// mesh shown on the object, its topology, selection, undo snapshots and panel settings.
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

		GDManager manager;
		const int maxBuffers = 20;

		public Mesh referencedMesh { get { return original; } set { original = value; } }
		public Renderer renderer { get { return objectRenderer; } set { objectRenderer = value; } }
		public Transform transform { get { return referencedGO != null ? referencedGO.transform : null; } }
		public bool isSkinned { get { return referencedRenderer != null; } }
		public GDBuffer buffer { get { return buffers.Count > 0 ? buffers[buffers.Count - 1] : null; } }

		public GDMesh GDMesh
		{
			get
			{
				if (_gdmesh == null && mesh != null)
					_gdmesh = Build(isSkinned, mesh, null);
				return _gdmesh;
			}
		}

		public GDController(GameObject go, GDManager manager)
		{
			Setup(go, manager);
		}

		// Takes the references from the object again. A mesh put on the object from outside
		// (an import, a rebuilt asset) becomes a new variant and is selected.
		public void Setup(GameObject go, GDManager manager)
		{
			this.manager = manager;
			referencedGO = go;
			referencedFilter = go.GetComponent<MeshFilter>();
			referencedRenderer = go.GetComponent<SkinnedMeshRenderer>();
			objectRenderer = go.GetComponent<Renderer>();
			Mesh shown = ShownMesh;
			if (meshes == null) meshes = new List<Mesh>();
			if (original == null || meshes.Count == 0)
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
			if (manager != null)
			{
				referencedCollider = manager.GetComponent<MeshCollider>();
				if (referencedCollider == null)
					referencedCollider = manager.gameObject.AddComponent<MeshCollider>();
			}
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
				return referencedFilter != null ? referencedFilter.sharedMesh : null;
			}
			set
			{
				if (referencedRenderer != null) referencedRenderer.sharedMesh = value;
				else if (referencedFilter != null) referencedFilter.sharedMesh = value;
			}
		}

		// When not built, or when meshes[selectedMesh] is not the mesh in use: makes sure it exists
		// (a copy of the current mesh is added for a new slot), shows it on the object and builds
		// its topology.
		public void CheckAndBuild(bool force = false)
		{
			if (built && !force && selectedMesh < meshes.Count && meshes[selectedMesh] == mesh) return;
			if (meshes == null) meshes = new List<Mesh>();
			if (meshes.Count == 0) meshes.Add(original);
			Mesh shown = ShownMesh;
			if (shown != null && shown != mesh && !meshes.Contains(shown))
			{
				meshes.Add(shown);
				selectedMesh = meshes.Count - 1;
			}
			if (selectedMesh < 0) selectedMesh = 0;
			while (meshes.Count <= selectedMesh)
				meshes.Add(MeshUtil.CloneMesh(mesh != null ? mesh : meshes[0]));
			if (meshes[selectedMesh] == null) return;
			mesh = meshes[selectedMesh];
			ShownMesh = mesh;
			_gdmesh = Build(isSkinned, mesh, _gdmesh);
			if (selection == null)
				selection = new MeshSelection(mesh);
			UpdateCollider();
			built = true;
		}

		public GDMesh Build(bool skinned, Mesh mesh, GDMesh gdmesh)
		{
			if (gdmesh == null) gdmesh = new GDMesh();
			gdmesh.Build(mesh);
			return gdmesh;
		}

		// The undo snapshot taken before each edit: a copy of the mesh and of the selection.
		public void UpdateBuffer()
		{
			if (mesh == null) return;
			buffers.Add(new GDBuffer(MeshUtil.CloneMesh(mesh), selection != null ? new MeshSelection(selection) : null));
			if (buffers.Count > maxBuffers) buffers.RemoveAt(0);
		}

		// The picking collider (on the manager's hidden object) takes the current mesh and the
		// object's placement.
		public void UpdateCollider()
		{
			if (referencedCollider == null && manager != null)
				referencedCollider = manager.GetComponent<MeshCollider>();
			if (referencedCollider == null) return;
			if (referencedGO != null)
			{
				Transform t = referencedCollider.transform;
				t.position = transform.position;
				t.rotation = transform.rotation;
				t.localScale = transform.lossyScale;
			}
			referencedCollider.sharedMesh = null;
			referencedCollider.sharedMesh = mesh;
		}
	}

	[Serializable]
	public class GDBuffer
	{
		public Mesh mesh;
		public MeshSelection selection;

		public GDBuffer(Mesh mesh, MeshSelection selection)
		{
			this.mesh = mesh;
			this.selection = selection;
		}
	}
}
