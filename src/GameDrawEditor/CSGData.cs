/*
 * Asset that stores a node graph as a list of nodes, plus its start and end nodes.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using GameDraw;

namespace GameDrawEditor
{
    public class CSGData : ScriptableObject
    {
		public List<Node> nodes;
		
		public Node startNode;
		public Node endNode;
	}
}
