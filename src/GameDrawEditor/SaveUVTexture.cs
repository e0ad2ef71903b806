/*
 * Renders a mesh's UV layout as a cyan wireframe image and lets the user save it as a PNG from the
 * editor. Every Save overload ends in the four-argument version. It builds the texture with
 * buildUVTexture, which draws each triangle edge through DrawLine, then passes it to SaveImg for
 * the file dialog and the write. Any exception along the way is logged rather than thrown.
 */
using System;
using UnityEditor;
using UnityEngine;



namespace GameDrawEditor
{
    [System.Serializable]
    public class UVSaveSettings
    {
        public bool saveByMaterialName = true;
        public bool saveSingleSheet = true;
        public bool useDebugFill = false;
        public string name = "UV_Map";
        /// <summary>
        /// Pixel width and height of the image; Save truncates both to integers.
        /// </summary>
        public Vector2 size = new Vector2(1024, 1024);
        /// <summary>
        /// True clears the background to transparent, false to opaque black.
        /// </summary>
        public bool isAlpha = true;
    }

    public class SaveUVTexture
    {
        public static void Save(Mesh m)
        {
            Save(m, null, new UVSaveSettings());
        }

        public static void Save(Mesh m, UVSaveSettings settings)
        {
            Save(m, null, settings);
        }

        public static void Save(Mesh m, MaterialSettings matSettings)
        {
			UVSaveSettings settings = new UVSaveSettings();
			settings.name = "UV_Map";
			Save (m, matSettings, settings);
        }

		public static void Save(Mesh m ,MaterialSettings matSettings, UVSaveSettings settings)
        {
            try
            {
                SaveImg(buildUVTexture((int)settings.size.x,(int)settings.size.y, Color.cyan, m.uv, m.triangles, settings.isAlpha), settings.name);
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to save file.\n" + e.Message);
            }
        }

        /// <summary>
        /// The endpoints are floored to whole pixels, and the line runs between those pixels.
        /// Pixels outside the image wrap with SetPixel, as the texture repeats.
        /// </summary>
        private static void DrawLine(Vector2 Point1, Vector2 Point2, Texture2D img, Color c)
        {
            int x0 = Mathf.FloorToInt(Point1.x), y0 = Mathf.FloorToInt(Point1.y);
            int x1 = Mathf.FloorToInt(Point2.x), y1 = Mathf.FloorToInt(Point2.y);
            int dx = Mathf.Abs(x1 - x0);
            int dy = Mathf.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1;
            int sy = y0 < y1 ? 1 : -1;
            // Bresenham error term: each step moves along x, y or both so the pixels follow the
            // ideal line. For example, (0,0) to (3,1) plots (0,0), (1,0), (2,1) and then the
            // endpoint (3,1).
            int err = dx - dy;
            // The loop exits on reaching the endpoint without plotting it, so it is set here
            // first. Equal endpoints draw just this one pixel.
            img.SetPixel(x1, y1, c);

            while (x0 != x1 || y0 != y1)
            {
                img.SetPixel(x0, y0, c);

                int e2 = err * 2;
                if (e2 > -dy)
                {
                    err -= dy;
                    x0 += sx;
                }
                if (e2 < dx)
                {
                    err += dx;
                    y0 += sy;
                }

            }
        }

        public static Texture2D buildUVTexture(int width, int height, Color c, Vector2[] uv, int[] triangles, bool isAlpha = true)
        {
            Texture2D Img = new Texture2D(width, height);

            for (int i = 0; i < Img.width; i++)
            {
                for (int j = 0; j < Img.height; j++)
                {
                    if (isAlpha)
                    {
                        Img.SetPixel(i, j, Color.clear);

                    }
                    else
                    {
                        Img.SetPixel(i, j, Color.black);
                    }
                }
            }

            // UVs in the 0..1 range map onto pixels by scaling with the image size. For example,
            // uv (0.5, 0.25) on a 1024 by 1024 image lands at (512, 256).
            Vector2 scale = new Vector2(Img.width, Img.height);
            // Indices are taken in groups of three, one triangle each, and all three edges are
            // drawn. An edge shared by two triangles is therefore drawn twice.
            for (int i = 0; i < triangles.Length; i += 3)
            {
                DrawLine(Vector2.Scale(uv[triangles[i + 1]], scale), Vector2.Scale(uv[triangles[i]], scale), Img, c);
                DrawLine(Vector2.Scale(uv[triangles[i + 2]], scale), Vector2.Scale(uv[triangles[i + 1]], scale), Img, c);
                DrawLine(Vector2.Scale(uv[triangles[i + 2]], scale), Vector2.Scale(uv[triangles[i]], scale), Img, c);
            }
            // Commits all the SetPixel changes to the texture.
            Img.Apply();
            return Img;
        }

        private static void SaveImg(Texture2D uvTexture, string fileName)
        {

            byte[] Bytes = uvTexture.EncodeToPNG();
            string path = UnityEditor.EditorUtility.SaveFilePanel("Save UV map.", Application.dataPath, fileName, "png");
            // The save panel returns an empty path when the user cancels, and then nothing is
            // written.
            if (path.Length != 0)
            {
                System.IO.Stream fStream = System.IO.File.Open(path, System.IO.FileMode.Create);
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fStream);
                bw.Write(Bytes);
                fStream.Close();
                // Refreshing makes the editor import the new PNG when it was saved inside the
                // project's Assets folder.
                AssetDatabase.Refresh(ImportAssetOptions.ForceUpdate);
            }
        }

    }
}
