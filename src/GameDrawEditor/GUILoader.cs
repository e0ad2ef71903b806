using System;
using System.IO;
using UnityEditor;
using UnityEngine;


namespace GameDrawEditor
{
    [Serializable]
    public class GUILoader
    {
        /// <summary>
        /// Static, so one path is shared by all loaders; once found or defaulted it is never
        /// searched again.
        /// </summary>
        public static string defaultPath;
        public static void SetPath(string path)
        {
            defaultPath = path;
        }

        public Texture2D LoadTexture(String relativePath)
        {
            //if not defined we use a predefined asset path we state
            if(defaultPath == null)
            {
                //its most likely this
                string[] paths = Directory.GetDirectories(Application.dataPath, "GameDraw", SearchOption.AllDirectories);
                if (paths != null && paths.Length > 0)
                {
                    //Get the relative path of the GameDraw folder
                    defaultPath = paths[0].Remove(0, Application.dataPath.Length - 6).Replace('\\', '/');
                } else {
                    //Cant find GameDraw path - Default
                    defaultPath = "Assets/GameDraw";
                }
            }

            // Returns null when nothing is at that path or the asset is not a Texture2D.
            return AssetDatabase.LoadAssetAtPath(defaultPath + "/" +relativePath, typeof(Texture2D)) as Texture2D;
        }

    }
}
