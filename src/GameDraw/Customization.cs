/*
 * Serializable morph data: a MeshMorph holds a mesh and a root Part, each Part lists vertex
 * indexes, nested Parts and States of stored positions, and a CharacterCustomizer refers to a
 * MeshMorph and the Part in use. These classes only hold and append data; none of this code moves
 * vertices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// Character customizer data: a tree of named parts (sets of vertices), each with states
	/// (stored positions) that sliders blend towards.
	/// </summary>
	[Serializable]
	public class CharacterCustomizer
	{
		public MeshMorph reference;
		public Part selected;
	}

	public class MeshMorph : ScriptableObject
	{
		public Mesh mesh;
		/// <summary>
		/// A new MeshMorph starts with an empty "Root" part, so there is a tree to add parts to.
		/// </summary>
		public Part root = new Part("Root", "", new int[0], new string[0]);
	}

	[Serializable]
	public class Part
	{
		public string PartName;
		public string Description;
		public List<string> Tags;
		public int[] VERTEX_INDEXES;
		public List<Part> Child = new List<Part>();
		public List<State> PART_STATES = new List<State>();

		public Part(string name, string description, int[] vertexIndexes, string[] tags)
		{
			PartName = name;
			Description = description;
			VERTEX_INDEXES = vertexIndexes;
			// The tags are copied, and a null array throws here, unlike in State.
			Tags = new List<string>(tags);
		}

		public void AddPart(string name, string description, int[] vertexIndexes, string[] tags)
		{
			// The new child is not returned; it can only be reached through Child.
			Child.Add(new Part(name, description, vertexIndexes, tags));
		}

		public void AddState(string name, string description, List<Vector3> positions, string[] tags = null)
		{
			PART_STATES.Add(new State(name, description, positions, tags));
		}
	}

	[Serializable]
	public class State
	{
		public string Name;
		public string Description;
		public List<string> Tags;
		public List<Vector3> VERTEX_VALUES;
		/// <summary>
		/// 0 is the base pose, 100 the stored positions.
		/// </summary>
		public float PartStateValue;

		public State(string name, string description, List<Vector3> positions, string[] tags)
		{
			Name = name;
			Description = description;
			// The caller's list is kept, not copied, so later changes to it show in the state.
			VERTEX_VALUES = positions;
			// Null tags become an empty list.
			Tags = new List<string>(tags ?? new string[0]);
		}
	}
}
