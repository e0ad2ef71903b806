/*
 * Collects a name, a description and comma-separated tags in an editor window. When Add is
 * pressed, it turns the controller's current mesh selection into an array of vertex IDs and passes
 * it to AddPart on the customizer's selected node. Part, face, element and line selection modes
 * each gather IDs their own way, and any other mode adds nothing. The face, element and line modes
 * drop duplicate IDs. The child count taken before the add is compared afterwards to decide
 * whether to move the selection and close. init must run before OnGUI, because OnGUI reads the
 * controller that init stores.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;

using ClipperLib;
using Poly2Tri;

public class SOLRABEXAddNewPart : EditorWindow
{
    public string PartName = "";
    public string PartDes = "";
    public string PartTag = "";
    public GameDraw.GDController controller;

    /// <summary>
    /// Gets the window of this type through GetWindow, stores the controller on it, and places it
    /// at a quarter of the screen size with a size of 300 by 250. For example, a 1600 by 900 screen
    /// puts it at (400, 225).
    /// </summary>
    public static SOLRABEXAddNewPart init(GameDraw.GDController controller)
    {
        SOLRABEXAddNewPart window = (SOLRABEXAddNewPart)EditorWindow.GetWindow(typeof(SOLRABEXAddNewPart));
        Rect wr = new Rect(Screen.width / 4, Screen.height / 4, 300, 250);
        window.controller = controller;
        window.position =wr;
        return window;
    }

    void OnGUI()
    {
        GUI.Label(new Rect(10, 10, 300, 15), "Add New Part");
        GUI.Label(new Rect(10, 40, 300, 15), "Part Name");
        // The name field's width follows Screen.width. In a window 300 wide it starts at x 80 and
        // is 200 wide.
        PartName = GUI.TextField(new Rect(80, 38, Screen.width - 100, 20), PartName);
        GUI.Label(new Rect(10, 60, 300, 15), "Add New Part Description");
        PartDes = GUI.TextField(new Rect(10, 80, Screen.width - 20, 60), PartDes);
        // This third field has no label of its own and holds the tags as one comma-separated
        // string.
        PartTag = GUI.TextField(new Rect(10, 150, Screen.width - 20, 60), PartTag);
        if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height - 70, 100, 40), "Add"))
        {
            PartTag = PartTag.Trim();
            // Trim only strips the ends of the whole string, and RemoveEmptyEntries drops the
            // empty pieces left by doubled or trailing commas, so "a,,b," gives "a" and "b".
            // Spaces inside stay, so "a, b" gives "a" and " b".
            string[] parttags = PartTag.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            // This is counted before any branch runs, so the check after the branches can tell
            // whether AddPart created a new child.
            int partsBefore = controller.characterCustomizer.selected.Child.Count;
            if (controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Part)
            {
                if (controller.selection.selectedVerticesIDs.Count > 0)
                {
                    // Part mode passes the selected vertex IDs on as they are, with no
                    // de-duplication.
                    controller.characterCustomizer.selected.AddPart(PartName, PartDes, controller.selection.selectedVerticesIDs.ToArray(), parttags);
                }
                else
                {
                    EditorUtility.DisplayDialog("Warnning", "You should first select the part on the current mesh", "Ok");
                }
            }
            else if (controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Face)
            {
                if (controller.selection.selectedTriangles.Count > 0)
                {
                    var currentMesh = controller.GDMesh;
                    List<int> newVerticesIDs = new List<int>();
                    // Adjacent selected faces share corner vertices, so Contains keeps each
                    // Traits.ID once. The list lookup makes this quadratic in the number of
                    // gathered IDs.
                    foreach(int tIndex in controller.selection.selectedTriangles)
                    {
                        GameDraw.GDMesh.Face f = currentMesh.faces[tIndex];
                        foreach(var vert in f.vertices)
                        {
                            if (!newVerticesIDs.Contains(vert.Traits.ID))
                            {
                                newVerticesIDs.Add(vert.Traits.ID);
                            }
                        }
                    }
                    controller.characterCustomizer.selected.AddPart(PartName, PartDes, newVerticesIDs.ToArray(), parttags);
                }
                else
                {
                    EditorUtility.DisplayDialog("Warnning", "You should first select the part on the current mesh", "Ok");
                }
            }
            else if (controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Element)
            {
                if (controller.selection.selectedElements.Count > 0)
                {
                    var currentMesh = controller.GDMesh;
                    List<int> newVerticesIDs = new List<int>();
                    foreach (int eleIndex in controller.selection.selectedElements)
                    {
                        GameDraw.GDMesh.Element ele = currentMesh.elements[eleIndex];
                        foreach (var fac in ele.faces)
                        {
                            foreach (var vert in fac.vertices)
                            {
                                // Unlike the other modes, element mode uses the vertex's position
                                // in the vertices list rather than Traits.ID. IndexOf returns -1
                                // for a vertex that is not in that list, and such vertices are
                                // skipped.
                                int ind = controller.GDMesh.vertices.IndexOf(vert);
                                if (!newVerticesIDs.Contains(ind) && ind != -1)
                                {
                                    newVerticesIDs.Add(ind);
                                }
                            }
                        }
                    }
                    controller.characterCustomizer.selected.AddPart(PartName, PartDes, newVerticesIDs.ToArray(), parttags);
                }
                else
                {
                    EditorUtility.DisplayDialog("Warnning", "You should first select the part on the current mesh", "Ok");
                }
            }
            else if (controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Line)
            {
                if (controller.selection.selectedEdges.Count > 0)
                {
                    var currentMesh = controller.GDMesh;
                    List<int> newVerticesIDs = new List<int>();
                    foreach (int eIndex in controller.selection.selectedEdges)
                    {
                        GameDraw.GDMesh.Edge edge = currentMesh.edges[eIndex];

                        // Both ends of every edge are added once each, so two selected edges that
                        // share a corner give three IDs.
                        if (!newVerticesIDs.Contains(edge.Vertex0.Traits.ID))
                        {
                            newVerticesIDs.Add(edge.Vertex0.Traits.ID);
                        }
                        if (!newVerticesIDs.Contains(edge.Vertex1.Traits.ID))
                        {
                            newVerticesIDs.Add(edge.Vertex1.Traits.ID);
                        }
                    }
                    controller.characterCustomizer.selected.AddPart(PartName, PartDes, newVerticesIDs.ToArray(), parttags);
                }
                else
                {
                    EditorUtility.DisplayDialog("Warnning", "You should first select the part on the current mesh", "Ok");
                }
            }
            // Moves the selection to the part just added and closes. After the warning nothing was
            // added, so the selection stays and the window stays open for another try.
            if (controller.characterCustomizer.selected.Child.Count > partsBefore)
            {
                controller.characterCustomizer.selected = controller.characterCustomizer.selected.Child[controller.characterCustomizer.selected.Child.Count - 1];
                this.Close();
            }
        }
    }
}
