/*
 * Randomly varies a part tree's blend states and reshapes the controller's mesh to match. Generate
 * walks down from a part, picking at least one child per level by coin flip and recursing into the
 * picks; RandStatePart flips a coin per child and recurses only under winners. Both call
 * RandomizeState, which rolls each state to 0–99 and moves the part's vertices, plus every vertex
 * sharing their hash, toward the state's stored shape. Tagged overloads limit rolls to states
 * carrying a given tag.
 */
using UnityEngine;
using GameDraw;
namespace GameDrawEditor{
	public class Randomize {
	
		public static void Generate(Part p, GDController controller)
		{
			bool sucess = false;
			int trys = 0;
			// With no children nothing happens; otherwise passes over the children repeat until at
			// least one child is picked.
			if(p.Child.Count >0)
			{
					while(!sucess)
					{
						foreach(Part child in p.Child)
						{
							trys+=1;
							float rng = UnityEngine.Random.Range(0f,1f);
							// Rounding a 0–1 draw gives 0 or 1, a roughly even coin flip.
							rng = Mathf.Round(rng);
							// trys counts across passes and resets on each pick, so after five
							// misses the next child is forced; with two children missing every
							// flip, passes give tries 1-2, 3-4, 5-6 and the sixth is taken.
							if(trys>5)
								rng =1;
								
							
							if(rng == 1)
							{
								trys = 0;
								sucess = true;
								RandomizeState(child, controller);
								
								Generate(child, controller);
							}
						}
					}
				
			}
		}
	
		public static void Generate(Part p, GDController controller, params string[] Tags)
		{
			bool sucess = false;
			int trys = 0;
			if(p.Child.Count >0)
			{
				while(!sucess)
				{
					foreach(Part child in p.Child)
					{
						trys+=1;
						float rng = UnityEngine.Random.Range(0f,1f);
						rng = Mathf.Round(rng);
						if(trys>5)
							rng =1;
						
						
						if(rng == 1)
						{
							trys = 0;
							sucess = true;
							RandomizeState(child, controller, Tags);
							
							Generate(child, controller, Tags);
						}
					}
				}
				
			}
		}
	public static void RandStatePart(Part selected, GDController controller)
	{
		foreach(Part p in selected.Child){
			// Integer Range(0,100) yields 0 to 99, half of them even, so each child has a 50%
			// chance and unchosen children's subtrees are skipped.
			if(UnityEngine.Random.Range(0,100) %2 ==0){
		
			RandomizeState(p, controller);
			
			if(p.Child.Count>0)
				RandStatePart(p,controller);
				
			}
		}
	}
	public static void RandStatePart(Part selected, GDController controller, params string[] Tags)
	{
		foreach(Part p in selected.Child){
			if(UnityEngine.Random.Range(0,100) %2 ==0){
				
				RandomizeState(p, controller, Tags);
				
				if(p.Child.Count>0)
					RandStatePart(p,controller, Tags);
				
			}
		}
	}
private static void RandomizeState(Part P, GDController controller)
{
		foreach(State s in P.PART_STATES)
		{
			float lastRNG = s.PartStateValue;
			s.PartStateValue = UnityEngine.Random.Range(0,100);
			
			
			// An identical roll leaves the mesh untouched.
			if(s.PartStateValue != lastRNG)
			{
				
				// Unity's mesh.vertices getter returns a copy, so edits collect in this array and
				// are written back once.
				Vector3[] vertices = controller.mesh.vertices;
				
				int x = 0;
				// x walks VERTEX_VALUES in step with VERTEX_INDEXES, so both lists must match in
				// order.
				foreach(int v in P.VERTEX_INDEXES )
				{
					GDMesh.Vertex vert = controller.GDMesh.vertices[v];
					
					// Every vertex sharing this hash moves too, keeping split copies of one
					// position together; each lerp starts from the mesh's value, not the working
					// copy.
					foreach(int i in controller.GDMesh.relatedVertices[vert.Traits.hashCode].buffer)
					{
						vertices[i] = Vector3.Lerp(controller.mesh.vertices[i], s.VERTEX_VALUES[x], s.PartStateValue/100);
						vert.Traits.position = vertices[i];
					}
					
					x++;
				}
				
				controller.mesh.vertices = vertices;
			}
		}
}
	
	private static void RandomizeState(Part P, GDController controller, params string[] Tags)
	{
		foreach(State s in P.PART_STATES)
		{
			foreach( string t in Tags)
			{
				// A state matching several tags is rolled once per matching tag.
				if (s.Tags.Contains (t) == true)
				{
					float lastRNG = s.PartStateValue;
					s.PartStateValue = UnityEngine.Random.Range(0,100);
					
					
					if(s.PartStateValue != lastRNG)
					{
						
						Vector3[] vertices = controller.mesh.vertices;
						
						int x = 0;
						foreach(int v in P.VERTEX_INDEXES )
						{
							GDMesh.Vertex vert = controller.GDMesh.vertices[v];
							
							foreach(int i in controller.GDMesh.relatedVertices[vert.Traits.hashCode].buffer)
							{
								vertices[i] = Vector3.Lerp(controller.mesh.vertices[i], s.VERTEX_VALUES[x], s.PartStateValue/100);
								vert.Traits.position = vertices[i];
							}
							
							x++;
						}
						
						controller.mesh.vertices = vertices;
					}
				}
			}
		}
	}


/// <summary>
/// Rerolls one part's states without visiting its children, by the same steps as the untagged
/// RandomizeState.
/// </summary>
public static void RandomizeSinglePartState(Part P, GDController controller)
{
		foreach(State s in P.PART_STATES)
		{
			float lastRNG = s.PartStateValue;
			s.PartStateValue = UnityEngine.Random.Range(0,100);
			
			
			if(s.PartStateValue != lastRNG)
			{
				
				Vector3[] vertices = controller.mesh.vertices;
				
				int x = 0;
				foreach(int v in P.VERTEX_INDEXES )
				{
					GDMesh.Vertex vert = controller.GDMesh.vertices[v];
					
					foreach(int i in controller.GDMesh.relatedVertices[vert.Traits.hashCode].buffer)
					{
						vertices[i] = Vector3.Lerp(controller.mesh.vertices[i], s.VERTEX_VALUES[x], s.PartStateValue/100);
						vert.Traits.position = vertices[i];
					}
					
					x++;
				}
				
				controller.mesh.vertices = vertices;
			}
		}
}
}

}
