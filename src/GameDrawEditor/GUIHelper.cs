/*
 * Builds and caches, in static fields, the GUI styles and icon-with-tooltip GUIContent arrays that
 * editor windows draw as toolbars and buttons. GetGameDrawPath finds the package folder once, as a
 * project-relative path. LoadForEditor calls it first, then loads each icon with
 * AssetDatabase.LoadAssetAtPath from that folder's Editor/Icons/Final directory. Each style and
 * array is created only while its field is null, so repeated calls cost only the null checks. All
 * callers share the static fields, and nothing here resets them once they are filled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEditor;
using GameDraw;

namespace GameDrawEditor
{
    public class GUIHelper
    {
        /// <summary>
        /// Project-relative package folder, such as Assets/GameDraw, that is put in front of every
        /// icon path. It is null until GetGameDrawPath first runs and is never recomputed here
        /// after that.
        /// </summary>
        public static string gameDrawPath;
        /// <summary>
        /// Icon button sets, one array per toolbar group, each null until LoadForEditor allocates
        /// and fills it. The item text is always empty, so only the image and tooltip show.
        /// Positions are fixed by the assignments below, so inserting an entry shifts every later
        /// index.
        /// </summary>
        public static GUIContent[] mainContent = null, mainContent2=null,
            editContent = null, editSubContent = null, uvContent = null, uvEditorContent = null, 
            createContent = null, supportContent = null, saveContent = null;
        public static GUIStyle originalStyle = null;
        /// <summary>
        /// A single icon-and-tooltip button for the original mesh, loaded from 7.png. Unlike the
        /// other buttons it is not part of an array.
        /// </summary>
        public static GUIContent originalContent = null;
        /// <summary>
        /// Yellow text styles built in LoadForEditor. titleStyle inherits the box look of the
        /// active skin, while numberStyle starts from a blank style.
        /// </summary>
        public static GUIStyle titleStyle = null, numberStyle = null;
        /// <summary>
        /// Four selection-mode buttons, in the same order as selectionText: vertex, edge,
        /// triangle/face and element.
        /// </summary>
        public static GUIContent[] selectionContent = null;
        /// <summary>
        /// Eight tab labels that are available at once, without lazy loading. The first six match
        /// the meaning of the tooltips on mainContent[0] to [5].
        /// </summary>
        public static string[] toolbarText = new string[] { "General", "Edit", "Optimize", "UV", "Create", "Sculpt", "Assets", "Support" };
        /// <summary>
        /// Text labels in the same order as selectionContent, so one selected index can pick either
        /// the icon or the name.
        /// </summary>
        public static string[] selectionText = new string[] { "Vertex", "Edge", "Triangle", "Element" };
        /// <summary>
        /// Can be called repeatedly: each block runs only while its target is null, so after the
        /// first call every later one costs just the checks. It reads GUI.skin, which Unity allows
        /// only during an OnGUI call, so it has to run from inside one.
        /// </summary>
        public static void LoadForEditor()
        {
            // This call must come first because every path below is built from gameDrawPath. If it
            // were still null, the concatenation would give paths such as "/Editor/Icons/..." that
            // load nothing.
            GetGameDrawPath();

            if (titleStyle == null)
            {
                // Copying GUI.skin.box keeps the box background and padding. Only this copy gets
                // the yellow text, so the shared skin is unchanged.
                titleStyle = new GUIStyle(GUI.skin.box);
                titleStyle.normal.textColor = Color.yellow;
            }
            if (numberStyle == null)
            {
                // Starting from an empty style means no background is drawn. The text is yellow,
                // turns red on hover, and is bold italic.
                numberStyle = new GUIStyle();
                numberStyle.normal.textColor = Color.yellow;
                numberStyle.hover.textColor = Color.red;
                numberStyle.fontStyle = FontStyle.BoldAndItalic;
            }

            if (originalContent == null)
            {
                // LoadAssetAtPath returns null for a missing file, and the as cast keeps that
                // null, so the button shows only its tooltip. The field is still set, so the load
                // is not retried.
                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/7.png", typeof(Texture2D)) as Texture2D;
                originalContent = new GUIContent("",tex, "Original Mesh");
            }

            // Nine entries whose icon files are not in index order: index 5 uses 41.png, 6 uses
            // 43.png and 7 uses 210.png, so match icons by index, not by file number. A failed
            // load leaves a null image in that slot, but the array itself is non-null and is not
            // reloaded.
            if (mainContent == null)
            {
                mainContent = new GUIContent[9];

                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/1.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "General information about your mesh");
                mainContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/2.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "Edit your mesh");
                mainContent[1] = content1;
                Texture2D tex2 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/3.png", typeof(Texture2D)) as Texture2D;
                GUIContent content2 = new GUIContent("", tex2, "Optimize your mesh");
                mainContent[2] = content2;
                Texture2D tex3 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/4.png", typeof(Texture2D)) as Texture2D;
                GUIContent content3 = new GUIContent("", tex3, "Edit mesh UV");
                mainContent[3] = content3;
                Texture2D tex4 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/5.png", typeof(Texture2D)) as Texture2D;
                GUIContent content4 = new GUIContent("", tex4, "Create new models");
                mainContent[4] = content4;
                Texture2D tex5 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/41.png", typeof(Texture2D)) as Texture2D;
                GUIContent content5 = new GUIContent("", tex5, "Sculpt");
                mainContent[5] = content5;
                Texture2D tex6 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/43.png", typeof(Texture2D)) as Texture2D;
                GUIContent content6 = new GUIContent("", tex6, "Show AssetWarehouse");
                mainContent[6] = content6;
                Texture2D tex7 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/210.png", typeof(Texture2D)) as Texture2D;
                GUIContent content7 = new GUIContent("", tex7, "Boolean Operations");
                mainContent[7] = content7;
                Texture2D tex8 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/8.png", typeof(Texture2D)) as Texture2D;
                GUIContent content8 = new GUIContent("", tex8, "Enable/Disable GameDraw");
                mainContent[8] = content8;
            }
            // The same four modes as selectionText, in the same order. Its files 21, 23, 20 and 22
            // are also used by editContent, so replacing one of those images changes both
            // toolbars.
            if (selectionContent == null)
            {
                selectionContent = new GUIContent[4];

                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/21.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "Vertices");
                selectionContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/23.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "Edges");
                selectionContent[1] = content1;
                Texture2D tex2 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/20.png", typeof(Texture2D)) as Texture2D;
                GUIContent content2 = new GUIContent("", tex2, "Faces");
                selectionContent[2] = content2;
                Texture2D tex3 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/22.png", typeof(Texture2D)) as Texture2D;
                GUIContent content3 = new GUIContent("", tex3, "Elements");
                selectionContent[3] = content3;
            }
            // Nine edit actions. Indices 0 and 1 reuse the vertex icon (21.png) and the element
            // icon (22.png) from selectionContent, and index 8 shares 210.png with mainContent[7].
            if (editContent == null)
            {
                editContent = new GUIContent[9];
                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/21.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "Edit mesh vertices");
                editContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/22.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "Edit mesh triangles");
                editContent[1] = content1;
                Texture2D tex2 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/24.png", typeof(Texture2D)) as Texture2D;
                GUIContent content2 = new GUIContent("", tex2, "Extrude selection");
                editContent[2] = content2;
                Texture2D tex3 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/25.png", typeof(Texture2D)) as Texture2D;
                GUIContent content3 = new GUIContent("", tex3, "Assign new material to selection");
                editContent[3] = content3;
                Texture2D tex4 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/26.png", typeof(Texture2D)) as Texture2D;
                GUIContent content4 = new GUIContent("", tex4, "Weld vertices");
                editContent[4] = content4;
                Texture2D tex5 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/27.png", typeof(Texture2D)) as Texture2D;
                GUIContent content5 = new GUIContent("", tex5, "Delete Selection");
                editContent[5] = content5;
                Texture2D tex6 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/28.png", typeof(Texture2D)) as Texture2D;
                GUIContent content6 = new GUIContent("", tex6, "Grow Selection");
                editContent[6] = content6;
                Texture2D tex7 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/29.png", typeof(Texture2D)) as Texture2D;
                GUIContent content7 = new GUIContent("", tex7, "Shrink Selection");
                editContent[7] = content7;
                Texture2D tex8 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/210.png", typeof(Texture2D)) as Texture2D;
                GUIContent content8 = new GUIContent("", tex8, "Boolean Operations");
                editContent[8] = content8;
            }
            // Two entries loaded by file name instead of number: mesh editing and model
            // customizing.
            if (editSubContent == null)
            {
                editSubContent = new GUIContent[2];
                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/EditMesh.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "Edit mesh");
                editSubContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/Customize.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "Customize model");
                editSubContent[1] = content1;
            }
            // Seven UV tools in the order rotate, translate, scale, rotate 90, flip X, flip Y.
            // Index 6 is the UV editor entry, whose own icons are in uvEditorContent.
            if (uvContent == null)
            {
                uvContent = new GUIContent[7];
                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/31.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "Rotate");
                uvContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/32.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "Translate");
                uvContent[1] = content1;
                Texture2D tex2 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/33.png", typeof(Texture2D)) as Texture2D;
                GUIContent content2 = new GUIContent("", tex2, "Scale");
                uvContent[2] = content2;
                Texture2D tex3 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/34.png", typeof(Texture2D)) as Texture2D;
                GUIContent content3 = new GUIContent("", tex3, "Rotate 90");
                uvContent[3] = content3;
                Texture2D tex4 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/35.png", typeof(Texture2D)) as Texture2D;
                GUIContent content4 = new GUIContent("", tex4, "Flip X");
                uvContent[4] = content4;
                Texture2D tex5 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/36.png", typeof(Texture2D)) as Texture2D;
                GUIContent content5 = new GUIContent("", tex5, "Flip Y");
                uvContent[5] = content5;
                Texture2D tex6 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/37.png", typeof(Texture2D)) as Texture2D;
                GUIContent content6 = new GUIContent("", tex6, "UV Editor (BETA)");
                uvContent[6] = content6;
            }
            // Entries are grouped as move 0–2, checker images 3–4, rotate 5–6 and scale 7–8. Each
            // base index plus one gives its _Over variant: 0→1, 5→6 and 7→8. Move also has a _Drag
            // image at index 2.
            if (uvEditorContent == null)
            {
                uvEditorContent = new GUIContent[9];
                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uv0.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "Move");
                uvEditorContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uv1.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "Move_Over");
                uvEditorContent[1] = content1;
                Texture2D tex2 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uv2.png", typeof(Texture2D)) as Texture2D;
                GUIContent content2 = new GUIContent("", tex2, "Move_Drag");
                uvEditorContent[2] = content2;
                Texture2D tex3 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uv3.png", typeof(Texture2D)) as Texture2D;
                GUIContent content3 = new GUIContent("", tex3, "Checker 1");
                uvEditorContent[3] = content3;
                Texture2D tex4 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uv4.png", typeof(Texture2D)) as Texture2D;
                GUIContent content4 = new GUIContent("", tex4, "Checker 2");
                uvEditorContent[4] = content4;
                Texture2D tex5 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uvr0.png", typeof(Texture2D)) as Texture2D;
                GUIContent content5 = new GUIContent("", tex5, "Rotate");
                uvEditorContent[5] = content5;
                Texture2D tex6 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uvr1.png", typeof(Texture2D)) as Texture2D;
                GUIContent content6 = new GUIContent("", tex6, "Rotate_Over");
                uvEditorContent[6] = content6;
                Texture2D tex7 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uvs0.png", typeof(Texture2D)) as Texture2D;
                GUIContent content7 = new GUIContent("", tex7, "Scale");
                uvEditorContent[7] = content7;
                Texture2D tex8 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/uvs1.png", typeof(Texture2D)) as Texture2D;
                GUIContent content8 = new GUIContent("", tex8, "Scale_Over");
                uvEditorContent[8] = content8;
            }
            // Three creation categories. Index 1 reuses 43.png, the same image as mainContent[6].
            if (createContent == null)
            {
                createContent = new GUIContent[3];
                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/40.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "Primitives");
                createContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/43.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "create buildings");
                createContent[1] = content1;
                Texture2D tex2 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/44.png", typeof(Texture2D)) as Texture2D;
                GUIContent content2 = new GUIContent("", tex2, "Utilities");
                createContent[2] = content2;
            }
            // Seven support entries, using files 51 to 57 in index order.
            if (supportContent == null)
            {
                supportContent = new GUIContent[7];
                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/51.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "Northwind Studio");
                supportContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/52.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "Manual");
                supportContent[1] = content1;
                Texture2D tex2 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/53.png", typeof(Texture2D)) as Texture2D;
                GUIContent content2 = new GUIContent("", tex2, "Tutorials");
                supportContent[2] = content2;
                Texture2D tex3 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/54.png", typeof(Texture2D)) as Texture2D;
                GUIContent content3 = new GUIContent("", tex3, "Support");
                supportContent[3] = content3;
                Texture2D tex4 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/55.png", typeof(Texture2D)) as Texture2D;
                GUIContent content4 = new GUIContent("", tex4, "Feedback");
                supportContent[4] = content4;
                Texture2D tex5 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/56.png", typeof(Texture2D)) as Texture2D;
                GUIContent content5 = new GUIContent("", tex5, "Other tools");
                supportContent[5] = content5;
                Texture2D tex6 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/57.png", typeof(Texture2D)) as Texture2D;
                GUIContent content6 = new GUIContent("", tex6, "Contact Us");
                supportContent[6] = content6;
            }
            // Nine save and import actions, using files 01 to 09 in index order. Indices 2 and 3
            // add to and remove from a list, and 4 and 5 save and load that list.
            if (saveContent == null)
            {
                saveContent = new GUIContent[9];
                Texture2D tex = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/01.png", typeof(Texture2D)) as Texture2D;
                GUIContent content = new GUIContent("", tex, "Save Mesh");
                saveContent[0] = content;
                Texture2D tex1 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/02.png", typeof(Texture2D)) as Texture2D;
                GUIContent content1 = new GUIContent("", tex1, "Export .OBJ");
                saveContent[1] = content1;
                Texture2D tex2 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/03.png", typeof(Texture2D)) as Texture2D;
                GUIContent content2 = new GUIContent("", tex2, "Add to List");
                saveContent[2] = content2;
                Texture2D tex3 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/04.png", typeof(Texture2D)) as Texture2D;
                GUIContent content3 = new GUIContent("", tex3, "Remove from List");
                saveContent[3] = content3;
                Texture2D tex4 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/05.png", typeof(Texture2D)) as Texture2D;
                GUIContent content4 = new GUIContent("", tex4, "Save edited list");
                saveContent[4] = content4;
                Texture2D tex5 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/06.png", typeof(Texture2D)) as Texture2D;
                GUIContent content5 = new GUIContent("", tex5, "Load edited list");
                saveContent[5] = content5;
                Texture2D tex6 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/07.png", typeof(Texture2D)) as Texture2D;
                GUIContent content6 = new GUIContent("", tex6, "Add to Primitives");
                saveContent[6] = content6;
                Texture2D tex7 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/08.png", typeof(Texture2D)) as Texture2D;
                GUIContent content7 = new GUIContent("", tex7, "Save as .ctm file (OpenCTM)");
                saveContent[7] = content7;
                Texture2D tex8 = AssetDatabase.LoadAssetAtPath(gameDrawPath + "/Editor/Icons/Final/09.png", typeof(Texture2D)) as Texture2D;
                GUIContent content8 = new GUIContent("", tex8, "Import .ctm file (OpenCTM)");
                saveContent[8] = content8;
            }

        }
        /// <summary>
        /// Returns the cached path and works it out only on the first call. GetDirectories without
        /// a SearchOption does not recurse, so only the top level of the Assets folder is searched
        /// for a directory named GameDraw. A copy nested deeper falls through to the fallback.
        /// </summary>
        public static string GetGameDrawPath()
        {
            if (gameDrawPath == null)
            {
                string[] fileEntries = Directory.GetDirectories(Application.dataPath, "GameDraw");
                if (fileEntries != null && fileEntries.Length > 0)
                {
                    // Application.dataPath ends in "/Assets", so removing dataPath.Length - 6
                    // leading characters keeps the path from "Assets" onward. Example: dataPath
                    // "C:/Proj/Assets" has 14 characters, giving 8, so "C:/Proj/Assets\GameDraw"
                    // becomes "Assets\GameDraw" and then "Assets/GameDraw". That is the
                    // project-relative form LoadAssetAtPath expects.
                    gameDrawPath = fileEntries[0].Remove(0, Application.dataPath.Length - 6).Replace('\\', '/');
                }
                else
                {
                    // Used when no top-level GameDraw folder exists. This value is cached like a
                    // found path, so later calls never search again, even if the folder appears
                    // later.
                    gameDrawPath = "Assets/Plugins/GameDraw"; // Fallback
                }
            }
            return gameDrawPath;
        }

    }
}
