/*
 * Paints onto mesh textures in the editor's scene view. Each public paint method casts a ray from
 * a GUI point and scales the hit's texture coordinate to pixels. It paints either the hit
 * renderer's main texture or PainterEditor.editedTexture. It then stamps an image, draws a DDA
 * line from the previous position, or draws a ring or a filled disc. Other helpers scale colour
 * arrays to and from 0..255, choose a segment count for a radius, and reimport a texture asset as
 * readable ARGB32 with a size cap.
 */
using UnityEngine;
using UnityEditor;

namespace GameDrawEditor
{
    public class TexturePaintUtility
    {
        public static void PaintTexture(Texture2D Image, Vector2 MousePosition, float size)
        {
            RaycastHit Hit;
            // Hit.textureCoord is only meaningful when the hit collider is a MeshCollider. A miss
            // leaves every texture untouched.
            if (Physics.Raycast(HandleUtility.GUIPointToWorldRay(new Vector3(MousePosition.x, MousePosition.y, 0)), out Hit))
            {
                Renderer rend = Hit.collider.GetComponent<Renderer>();
                Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
                Vector2 pixelUV = Hit.textureCoord;
                // textureCoord runs 0..1, so multiplying by the texture size gives the pixel under
                // the cursor. For example, 0.5 on a 512-wide texture is column 256.
                pixelUV.x *= tex.width;
                pixelUV.y *= tex.height;
                int xa = 0;
                int ya = 0;
                Color[] mainImage = tex.GetPixels();
                // GetPixels returns copies, so the blend works on arrays and the Image texture
                // itself is not changed.
                Color[] overlayImage = Image.GetPixels();
                // The stamp's first pixel sets the colour subtracted in the blend: black when its
                // grayscale is zero, otherwise white. Stamp pixels equal to that colour then leave
                // the texture pixel unchanged, since main + c - c = main.
                Color inv_color = overlayImage[0].grayscale == 0 ? Color.black : Color.white;

                // The window spans the stamp's size centred on the hit pixel. x and y walk texture
                // pixels while xa and ya track the matching stamp column and row.
                for (int x = (int)pixelUV.x - Image.width / 2; x < pixelUV.x + Image.width / 2 - 1; x++)
                {
                    for (int y = (int)pixelUV.y - Image.height / 2; y < pixelUV.y + Image.height / 2; y++)
                    {
                        int MainPixelLocation = y * tex.width + x;
                        // Texture pixels are addressed row-major as y * width + x, and only the
                        // flat index is bounded here.
                        if (MainPixelLocation >= 0 && MainPixelLocation < mainImage.Length)
                            if (overlayImage.Length > ya * Image.width + xa)
                                overlayImage[ya * Image.width + xa] = mainImage[MainPixelLocation] + overlayImage[ya * Image.width + xa] - inv_color;
                        ya++;
                    }
                    ya = 0;
                    xa++;
                }

                // The blended block is written back only when the whole stamp lies inside the
                // texture, so a stamp overlapping an edge paints nothing.
                if ((int)pixelUV.x + Image.width / 2 < tex.width && (int)pixelUV.x - Image.width / 2 >= 0 && (int)pixelUV.y - Image.height / 2 >= 0 && (int)pixelUV.y + Image.height / 2 < tex.height)
                {
                    // The block starts at the same lower-left corner the blend window began at.
                    tex.SetPixels((int)pixelUV.x - Image.width / 2, (int)pixelUV.y - Image.height / 2, Image.width, Image.height, overlayImage);
                    tex.Apply();
                }
            }
        }

        public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, Color color, float radius, bool Fill)
        {
            RaycastHit Hit;
            if (Physics.Raycast(HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x, NextPosition.y, 0)), out Hit))
            {
                Renderer rend = Hit.collider.GetComponent<Renderer>();
                // The circle brushes paint PainterEditor.editedTexture, not the hit object's
                // material texture. LastPosition is scaled but only the new hit point is drawn.
                Texture2D tex = PainterEditor.editedTexture;
                Vector2 pixelUV = Hit.textureCoord;
                pixelUV.x *= tex.width;
                pixelUV.y *= tex.height;
                Vector2 pixelLastUV = LastPosition;
                pixelLastUV.x *= tex.width;
                pixelLastUV.y *= tex.height;
				// Without Fill, only a ring of 500 points is drawn. With Fill, the same colour is
				// used for both the disc and its border.
				if (!Fill)
					DrawCircle (pixelUV.x, pixelUV.y, radius, 500, tex, color);
				else
					DrawCircle (pixelUV.x, pixelUV.y, radius, 500, tex, color, color);
            }
        }

        public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, Color Fillcolor, Color BorderColor, float radius)
        {
            RaycastHit Hit;
            if (Physics.Raycast(HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x, NextPosition.y, 0)), out Hit))
            {
                Renderer rend = Hit.collider.GetComponent<Renderer>();
                Texture2D tex = PainterEditor.editedTexture;
                Vector2 pixelUV = Hit.textureCoord;
                pixelUV.x *= tex.width;
                pixelUV.y *= tex.height;
                Vector2 pixelLastUV = LastPosition;
                pixelLastUV.x *= tex.width;
                pixelLastUV.y *= tex.height;
                // This overload traces the ring with 700 points instead of 500.
                DrawCircle(pixelUV.x, pixelUV.y, radius, 700, tex, Fillcolor, BorderColor);
            }
        }

        public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, Color color)
        {
            RaycastHit Hit;
            if (Physics.Raycast(HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x, NextPosition.y, 0)), out Hit))
            {

                Renderer rend = Hit.collider.GetComponent<Renderer>();
                Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
                Vector2 pixelUV = Hit.textureCoord;
                pixelUV.x *= tex.width;
                pixelUV.y *= tex.height;
                // LastPosition is multiplied by the texture size directly, so callers pass it as a
                // 0..1 texture coordinate. NextPosition, by contrast, is a GUI point that goes
                // through the raycast.
                Vector2 pixelLastUV = LastPosition;
                pixelLastUV.x *= tex.width;
                pixelLastUV.y *= tex.height;

                // Line only sets pixels, so Apply follows to commit the stroke.
                Line((int)pixelLastUV.x, (int)pixelLastUV.y, (int)pixelUV.x, (int)pixelUV.y, color, tex);
                tex.Apply();
            }
        }

        public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, float r, float g, float b)
        {
            RaycastHit Hit;

            if (Physics.Raycast(HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x, NextPosition.y, 0)), out Hit))
            {

                Renderer rend = Hit.collider.GetComponent<Renderer>();
                Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
                Vector2 pixelUV = Hit.textureCoord;
                pixelUV.x *= tex.width;
                pixelUV.y *= tex.height;
                Vector2 pixelLastUV = LastPosition;
                pixelLastUV.x *= tex.width;
                pixelLastUV.y *= tex.height;


                // Same stroke as the Color overload, with an opaque colour built from three
                // channels.
                Line((int)pixelLastUV.x, (int)pixelLastUV.y, (int)pixelUV.x, (int)pixelUV.y, new Color(r, g, b), tex);
                tex.Apply();
            }
        }
        public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, float r, float g, float b, float a)
        {
            RaycastHit Hit;

            if (Physics.Raycast(HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x, NextPosition.y, 0)), out Hit))
            {

                Renderer rend = Hit.collider.GetComponent<Renderer>();
                Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
                Vector2 pixelUV = Hit.textureCoord;
                pixelUV.x *= tex.width;
                pixelUV.y *= tex.height;
                Vector2 pixelLastUV = LastPosition;
                pixelLastUV.x *= tex.width;
                pixelLastUV.y *= tex.height;


                Line((int)pixelLastUV.x, (int)pixelLastUV.y, (int)pixelUV.x, (int)pixelUV.y, new Color(r, g, b, a), tex);
                tex.Apply();
            }
        }

        static void Line(int x1, int y1, int x2, int y2, Color color, Texture2D Image)
        {
            float x, y;
            float dx = x2 - x1;
            float dy = y2 - y1;

            int step;

            // step is the longer axis length in pixels, so each increment moves at most one pixel
            // on either axis and leaves no gaps. For example, (0,0) to (4,2) gives step 4,
            // increments (1, 0.5) and pixels (0,0), (1,0), (2,1), (3,1), (4,2).
            if (Mathf.Abs(dx) > Mathf.Abs(dy))
                step = (int)Mathf.Abs(dx);
            else
                step = (int)Mathf.Abs(dy);

            float Xincrement = dx / step;
            float Yincrement = dy / step;

            x = x1;
            y = y1;

            Image.SetPixel((int)x, (int)y, color);


            for (int i = 1; i <= step; i++)
            {
                x = x + Xincrement;
                y = y + Yincrement;
                // Coordinates are truncated toward zero rather than rounded.
                Image.SetPixel((int)x, (int)y, color);

            }
        }

        static void Line(int x1, int y1, int x2, int y2, float r, float g, float b, Texture2D Image)
        {
            float x, y;
            float dx = x2 - x1;
            float dy = y2 - y1;

            int step;

            if (Mathf.Abs(dx) > Mathf.Abs(dy))
                step = (int)Mathf.Abs(dx);
            else
                step = (int)Mathf.Abs(dy);

            float Xincrement = dx / step;
            float Yincrement = dy / step;

            x = x1;
            y = y1;

            Image.SetPixel((int)x, (int)y, new Color(r, g, b));


            for (int i = 1; i <= step; i++)
            {
                x = x + Xincrement;
                y = y + Yincrement;
                Image.SetPixel((int)x, (int)y, new Color(r, g, b));

            }
        }
        static void Line(int x1, int y1, int x2, int y2, float r, float g, float b, float a, Texture2D Image)
        {
            float x, y;
            float dx = x2 - x1;
            float dy = y2 - y1;

            int step;

            if (Mathf.Abs(dx) > Mathf.Abs(dy))
                step = (int)Mathf.Abs(dx);
            else
                step = (int)Mathf.Abs(dy);

            float Xincrement = dx / step;
            float Yincrement = dy / step;

            x = x1;
            y = y1;

            Image.SetPixel((int)x, (int)y, new Color(r, g, b, a));

           
            for (int i = 1; i <= step; i++)
            {
                x = x + Xincrement;
                y = y + Yincrement;
                Image.SetPixel((int)x, (int)y, new Color(r, g, b, a));

            }
        }

        public static Color[] ConvertTo8Bit(Texture2D t)
        {
            Color[] RGB = t.GetPixels();
            for (int i = 0; i < RGB.Length; i++)
            {
                // Every channel is multiplied, alpha included, so opaque white becomes (255, 255,
                // 255, 255).
                RGB[i] *= 255;
            }

            return RGB;
        }

        public static Color[] ConvertFrom8Bit(Color[] t)
        {
            Color[] RGB = new Color[t.Length];
            for (int i = 0; i < RGB.Length; i++)
            {
                RGB[i] = t[i] / 255.0f;
                // Alpha is set to 1 rather than divided back, so a round trip through
                // ConvertTo8Bit always returns opaque colours.
                RGB[i].a = 1;
            }

            return RGB;
        }

        public static void DrawCircle(float cx, float cy, float r, int num_segments, Texture2D image, Color cc)
        {
            // The ring is traced by rotating (r, 0) by theta at each step, using a cosine and sine
            // computed once.
            float theta = 2 * 3.1415926f / num_segments;
            float c = Mathf.Cos(theta);
            float s = Mathf.Sin(theta);
            float t;

            float x = r;
            float y = 0;

            // Only num_segments separate points are plotted, 2πr / num_segments apart. For
            // example, r = 100 with 500 segments spaces them about 1.26 pixels apart.
            for (int i = 0; i < num_segments; i++)
            {
                image.SetPixel((int)(x + cx), (int)(y + cy), cc);
                t = x;
                x = c * x - s * y;
                y = s * t + c * y;

            }

            // This Apply also commits the spokes drawn by the filled overload, which calls here
            // last.
            image.Apply();
        }

        public static void DrawCircle(float cx, float cy, float r, int num_segments, Texture2D image, Color FillColour, Color BorderColor)
        {
            float theta = 2 * 3.1415926f / num_segments;
            float c = Mathf.Cos(theta);
            float s = Mathf.Sin(theta);
            float t;

            // Spokes reach radius r - 1, so the border ring drawn at r afterwards sits just
            // outside them.
            float x = r - 1;
            float y = 0;

            for (int i = 0; i < num_segments; i++)
            {
                // The disc is filled with num_segments lines from the centre to the rim. These
                // lines are not applied here; the border call below commits them.
                Line((int)cx, (int)cy, (int)(x + cx), (int)(y + cy), FillColour, image);
                t = x;
                x = c * x - s * y;
                y = s * t + c * y;
            }

            DrawCircle(cx, cy, r, num_segments, image, BorderColor);
        }

        public static int GetNumCircleSegments(float r)
        {
            // The count grows with the square root of the radius: r = 25 gives 50 segments and r =
            // 100 gives 100.
            return (int)(10f * Mathf.Sqrt(r));
        }

        public static void Resize(Texture2D tex, int size)
        {

            // Works only on textures that are project assets with a TextureImporter. isReadable
            // lets scripts get and set pixels, and maxTextureSize caps the imported width and
            // height at size.
            TextureImporter import = AssetImporter.GetAtPath(AssetDatabase.GetAssetPath(tex)) as TextureImporter;
            import.isReadable = true;
            import.textureFormat = TextureImporterFormat.ARGB32;
            import.maxTextureSize = size;
            // The importer changes take effect only once the asset is reimported.
            AssetDatabase.ImportAsset(import.assetPath, ImportAssetOptions.ForceUpdate);
            AssetDatabase.Refresh();
        }



    }
}
