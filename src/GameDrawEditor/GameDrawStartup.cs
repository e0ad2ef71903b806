/*
 * Adds a scene-view drag mode that turns dropped texture assets into sprite objects. Editor load
 * hooks the scene GUI handler, and a menu item flips the shared dragEnabled flag. While the flag
 * is set, each scene GUI pass claims texture drags. On drop, each texture is made readable, then
 * its sprite is built and placed.
 */
using System;
using UnityEngine;
using UnityEditor;

namespace GameDrawEditor
{
    [InitializeOnLoad]
    public class GameDrawStartup {

        public static bool dragEnabled = false;

        static GameDrawStartup() {
            SceneView.onSceneGUIDelegate += HandleSceneGUI;
        }

        [MenuItem("GameDraw/GameDraw 2D/Enable-Disable Drag", priority = 22)]
        public static void ToggleDrag() {
            // Re-adds the handler only when it is missing, so it is not registered twice.
            if (!GeneralUtilities.IsEventHandlerRegistered (HandleSceneGUI, SceneView.onSceneGUIDelegate)) {
                SceneView.onSceneGUIDelegate += HandleSceneGUI;
            }
            dragEnabled = !dragEnabled;
            GameDrawAnalytics.LogPage ("Drag Mode");
        }

        private static void RunOnce() {
        }
        
        public static void HandleSceneGUI (SceneView view) {
            if (dragEnabled) {
                HandleTextureDrag ();
            }
        }

        private static void HandleTextureDrag() {
            // A drag that holds a texture is claimed, so its drop arrives as DragPerform; leaving
            // the view or cancelling ends it with DragExited only.
            if (Event.current.type == EventType.DragUpdated && Array.Exists(DragAndDrop.objectReferences, o => o is Texture2D)) {
                DragAndDrop.visualMode = DragAndDropVisualMode.Copy;
                Event.current.Use();
            }
            if (Event.current.rawType == EventType.DragPerform) {
                // Index into DragAndDrop.paths, kept in step with objectReferences by also
                // advancing on skipped assets.
                int dropIndex = 0;                
                foreach (UnityEngine.Object obj in DragAndDrop.objectReferences) {
                    UnityEngine.Texture2D tex = obj as UnityEngine.Texture2D;                    
                    // Only textures become sprites; other assets are passed over.
                    if (tex == null) { dropIndex++; continue; }
                    TextureImporter texImporter = (TextureImporter)AssetImporter.GetAtPath (DragAndDrop.paths[dropIndex]);
                    // Unreadable textures are reimported as readable ARGB32 so their pixel data
                    // can be accessed from script.
                    if (!texImporter.isReadable) {
                        texImporter.textureType = TextureImporterType.Advanced;
                        texImporter.isReadable = true;
                        texImporter.textureFormat = TextureImporterFormat.ARGB32;
                        AssetDatabase.ImportAsset (DragAndDrop.paths[dropIndex], ImportAssetOptions.ForceUpdate);
                    }
                    dropIndex++;
                    GenerateSprite (tex);
                }
            }
        }

        private static void GenerateSprite(Texture2D tex) {
            DrawPad.texture = tex;
            DrawPad.col = Color.white;
            DrawPad.extrudeWidth = 1.0f;
            Rect rect;
            GameObject createdObj = GenerateMesh.generateObjectSprite (tex, out rect);
            // Places the object at the returned rect's x plus 10 and y plus height minus 30, at
            // the depth given by getSpawnTranslation.
            Vector3 pos = SceneView.currentDrawingSceneView.camera.ScreenToWorldPoint (new Vector3(rect.x + 10, rect.y + rect.height - 30, getSpawnTranslation()));
            if (createdObj != null) {
				createdObj.transform.position = pos;
                createdObj.transform.rotation = Quaternion.identity;
                // Starts unrotated, then turns 90 degrees about world X.
                createdObj.transform.Rotate (90, 0, 0, Space.World);
            }
        }

        /// <summary>
        /// Depth at which the view's visible height spans Screen.height world units; with a 60
        /// degree field of view and 600 pixels, that is 600 / (2 × tan 30°) ≈ 520.
        /// </summary>
        private static float getSpawnTranslation() {
            return (float)(Screen.height / (2d * Mathf.Tan((float)(SceneView.currentDrawingSceneView.camera.fieldOfView * 0.5 * Mathf.Deg2Rad))));
        }
    }
}
