using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	// Character customizer data: a tree of named parts (sets of vertices), each with states
	// (stored positions) that sliders blend towards.
	[Serializable]
	public class CharacterCustomizer
	{
		public MeshMorph reference;
		public Part selected;
	}

	public class MeshMorph : ScriptableObject
	{
		public Mesh mesh;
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
			Tags = new List<string>(tags ?? new string[0]);
		}

		public Part AddPart(string name, string description, int[] vertexIndexes, string[] tags)
		{
			var part = new Part(name, description, vertexIndexes, tags);
			Child.Add(part);
			return part;
		}

		public State AddState(string name, string description, List<Vector3> positions, string[] tags = null)
		{
			var state = new State(name, description, positions, tags);
			PART_STATES.Add(state);
			return state;
		}
	}

	[Serializable]
	public class State
	{
		public string Name;
		public string Description;
		public List<string> Tags;
		public List<Vector3> VERTEX_VALUES;
		// 0 is the base pose, 100 the stored positions.
		public float PartStateValue;

		public State(string name, string description, List<Vector3> positions, string[] tags)
		{
			Name = name;
			Description = description;
			VERTEX_VALUES = positions;
			Tags = new List<string>(tags ?? new string[0]);
		}
	}
}
