using System;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// The panel settings of one controller.
	/// </summary>
	[Serializable]
	public class GUIBuffer
	{
		/// <summary>
		/// Tabs: 0 General, 1 Edit, 2 Optimize, 3 UV, 4 Create, 5 Sculpt, 6 Warehouse, 7 Boolean.
		/// </summary>
		public int mainSelectionNum;
		/// <summary>
		/// Edit page: 0 mesh editing, 1 customizer.
		/// </summary>
		public int editSelectionNum;
		public string[] editSelection = new string[] { "Edit Mesh", "Customizer" };
		/// <summary>
		/// Create page: 0 primitives, 1 buildings, 2 utilities.
		/// </summary>
		public int createSelectionNum;
		public string[] createSelection = new string[] { "Primitives", "Buildings", "Utilities" };
		/// <summary>
		/// Sub-object mode, in MeshSelection.SelectionType order.
		/// </summary>
		public int selectionNum;

		public bool useMaterialID;
		public int materialID;
		public float weldThreshold = 0.01f;
		public bool subdivideSelection;
		public bool useFreeform;

		public bool useSoftSelection;
		public float softSelectionAmount = 0.25f;
		public bool softSelectionOnChange;
		public bool SelectionByBrush;
		public Texture2D SelectionBrushTexture;
		public float SoftSelectionBrushRadius = 1f;

		public string primitiveName;
		public Texture2D primitiveIcon;

		public bool CreateStatesFromMesh;
		public Mesh ImportedMesh;
	}
}
