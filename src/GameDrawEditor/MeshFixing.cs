/*
 * Editor mesh operations for a GDController: reversing the winding of selected faces, and
 * generating lightmap UVs for static objects. FlipFaceNormal copies each submesh's index list and
 * turns a FaceElement selection into the IDs of its faces. It swaps the first and third index of
 * each selected triangle in the copies and in the GDMesh face, then writes every submesh back and
 * refreshes bounds and collider. GenerateLightmapUVs uses the given objects or, when none are
 * passed, the deep editor selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEditor;
using GameDraw;

namespace GameDrawEditor {
public class MeshFixing {

    public static void FlipFaceNormal( GDController controller ) {

        List<List<int>> raw_triangles = new List<List<int>>( controller.referencedMesh.subMeshCount );
        
        for ( int i = 0; i < controller.mesh.subMeshCount; i++ ) {
            raw_triangles.Add( new List<int>( controller.mesh.GetTriangles( i ) ) );
        }

        if ( controller.selection.selectionType == MeshSelection.SelectionType.FaceElement ) {
            // The face list is rebuilt from the selected elements, so any earlier face selection
            // is replaced.
            controller.selection.selectedTriangles.Clear();

            foreach ( int i in controller.selection.selectedElements ) {
                GDMesh.Element element = controller.GDMesh.elements[i];

                foreach ( GDMesh.Face face in element.Faces ) {
                    controller.selection.selectedTriangles.Add( face.Traits.ID );
                }
            }
        }

        if ( controller.selection.selectionType == MeshSelection.SelectionType.Face ||
            controller.selection.selectionType == MeshSelection.SelectionType.FaceElement ) {
            if ( controller.selection.selectedTriangles != null && controller.selection.selectedTriangles.Count > 0 ) {

                foreach ( int tri_id in controller.selection.selectedTriangles ) {

                    GDMesh.Face face = controller.GDMesh.Faces[tri_id];

                    int accumulate = 0;
                    int submesh = 0;
                    int index = 0;

                    // Face IDs count triangles across all submeshes in order, and this loop maps
                    // the flat index to a submesh and offset. For index counts 6 and 9 and ID 3,
                    // corrected_id is 9: it skips submesh 0 (accumulate 6) and lands at submesh 1,
                    // index 3.
                    int corrected_id = face.Traits.ID * 3;
                    for ( int i = 0; i < raw_triangles.Count; i++ ) {
                        if ( corrected_id < raw_triangles[i].Count + accumulate ) {
                            submesh = i;
                            index = corrected_id - accumulate;
                            break;
                        }
                        else {
                            accumulate += raw_triangles[i].Count;
                        }
                    }

                    // Swapping the first and last index reverses the winding so the face points
                    // the other way; the GDMesh vertices get the same swap to stay in step.
                    int temp = raw_triangles[submesh][index];
                    raw_triangles[submesh][index] = raw_triangles[submesh][index + 2];
                    raw_triangles[submesh][index + 2] = temp;

                    GDMesh.Vertex temp_vert = face.Vertices[0];
                    face.Vertices[0] = face.Vertices[2];
                    face.Vertices[2] = temp_vert;
                }
            }
        }
        // Every submesh is written back, even when nothing was selected.
        controller.mesh.subMeshCount = raw_triangles.Count;
        int set_submesh = 0;
        foreach ( List<int> raw_subset in raw_triangles ) {
            controller.mesh.SetTriangles( raw_subset.ToArray(), set_submesh );
            set_submesh++;
        }

        controller.mesh.RecalculateBounds();
        controller.UpdateCollider();
    }

    public static void GenerateLightmapUVs( UnityEngine.Object[] objs = null ) {

        if ( objs == null ) {
            objs = Selection.GetFiltered( typeof( GameObject ), SelectionMode.Deep );
        }

        foreach ( UnityEngine.Object o in objs ) {

            GameObject g_o = (GameObject) o;
            // Only static objects whose filter has a shared mesh get new UV2s.
            if ( g_o.isStatic ) {
                MeshFilter mf = g_o.GetComponent<MeshFilter>();
                if ( mf != null && mf.sharedMesh != null ) {
                    Vector2[] new_uv2s = Unwrapping.GeneratePerTriangleUV( mf.sharedMesh );

                    MeshUtility.SetPerTriangleUV2( mf.sharedMesh, new_uv2s );
                }
            }
        }
    }

}

}
