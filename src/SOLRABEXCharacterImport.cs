/*
 * For every part below the given one, adds a state holding the imported mesh's vertex positions
 * unless one of that part's existing states already matches the import at each vertex. Part vertex
 * indices are mapped to imported vertices through the controller's GDMesh, and the controller's
 * selected part follows each child as it is checked.
 */
using GameDraw;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

public class SOLRABEXCharacterImport : Editor
{
    public static void CheckForChanges(Part p, Mesh ImportedMesh, GDController controller)
    {
        if(p.Child.Count > 0)
        {
            foreach (Part child in p.Child)
            {
                controller.characterCustomizer.selected = child;
                bool[] differingVertices = new bool[child.VERTEX_INDEXES.Length];
                bool[] differingStates = new bool[child.PART_STATES.Count];
                // Cleared when any state matches; with no states at all it stays true, so a state
                // is added.
                bool generateState = true;
                int stateCounter = 0;
                int indexCounter = 0;
                Vector3[] sharedStateVectors = new Vector3[child.VERTEX_INDEXES.Length];
                foreach (var s in child.PART_STATES)
                {
                    indexCounter = 0;
                    // Each state is compared on its own, so the per-vertex flags start clear.
                    System.Array.Clear(differingVertices, 0, differingVertices.Length);
                    foreach (var index in child.VERTEX_INDEXES)
                    {
                        // The part's vertex index picks a GDMesh vertex whose Traits.hashCode keys
                        // relatedVertices, and the first buffer entry indexes the imported mesh;
                        // state values follow VERTEX_INDEXES order, hence the shared counter.
                        Vector3 importedVertex = ImportedMesh.vertices[controller.GDMesh.relatedVertices[controller.GDMesh.vertices[index].Traits.hashCode].buffer[0]];
                        Vector3 stateVertex = s.VERTEX_VALUES[indexCounter];
                        // Unity's Vector3 inequality tolerates tiny float differences, so
                        // near-equal positions count as matching.
                        if (stateVertex != importedVertex)
                        {
                            differingVertices[indexCounter] = true;
                        }
                        indexCounter++;
                    }

                    foreach (var b in differingVertices)
                    {
                        if (b == true)
                        {
                            // This state differs from the import in at least one vertex.
                            differingStates[stateCounter] = true;
                            break;
                        }
                    }
                    stateCounter++;
                }

                foreach (var b in differingStates)
                {
                    if (!b)
                    {
                        generateState = false;
                        break;
                    }
                }

                if (generateState)
                {
                    for (int i = 0; i < child.VERTEX_INDEXES.Length; i++)
                    {
                        sharedStateVectors[i] = ImportedMesh.vertices[controller.GDMesh.relatedVertices[controller.GDMesh.vertices[child.VERTEX_INDEXES[i]].Traits.hashCode].buffer[0]];
                    }
                    child.AddState(ImportedMesh.name, "", new List<Vector3>(sharedStateVectors));
                }
            }
            // Recursion runs after every direct child is handled, covering the whole tree
            // depth-first; a leaf stops at the Count check.
            foreach(var child in p.Child)
            {
                CheckForChanges(child, ImportedMesh, controller);
            }
        }
    }
}
