/*
 * Rasterizes lines, circles, brush stamps and flood fills into Texture2D pixels for an editor
 * painting tool, and draws GL line previews with a shared material. The instance stroke methods
 * take GUI mouse coordinates, subtract the origin of texRect and flip y against the height of the
 * texture field, so both fields must describe the target before a stroke. DrawBrush and
 * DrawTextureBrush step a DDA path between two points and stamp a shape or brush image at each
 * step into one pixel array, which they write back with a single SetPixels and Apply. The static
 * PaintColor and PaintTexture overloads instead cast a ray from a GUI point into the scene, scale
 * the hit's texture coordinate to pixels of the renderer's main texture and draw there. Circles
 * are traced by rotating one point by a fixed angle over and over; filled circles draw spokes from
 * the centre to each rim point.
 */
using System.Collections;
using UnityEngine;
using UnityEditor;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using GameDraw;
using ClipperLib;
using System.Linq;
using Polygon = System.Collections.Generic.List<ClipperLib.IntPoint>;
using Polygons = System.Collections.Generic.List<System.Collections.Generic.List<ClipperLib.IntPoint>>;
using Poly2Tri;


namespace GameDrawEditor {
	/// <summary>
	/// Holds the tool's drawing settings and on-screen layout as public fields read by the instance
	/// methods, next to static helpers that need no instance.
	/// </summary>
	public class CanvasPainter
	{
		// Math Functions
		public int x1=0,x2=0,x3=0,y1=0,y2=0,y3=0;
		public Vector3 previous = Vector3.zero, current = Vector3.zero, point1 = Vector3.zero, point3 = Vector3.zero;
		public bool drag = false, filled = false, lines = false, poly = false,rect = false,triangle = false, circle = false, pickershow = false;
		public int count = 0;
		public Texture2D texture = null,myTexture = null;
		
		/// <summary>
		/// Static, so every painter shares one material; it is created green on first use by either
		/// GL drawing method.
		/// </summary>
		public static Material dmat = null;
		
		/// <summary>
		/// Points are read in pairs, each pair one separate segment, so callers pass an even number
		/// of points.
		/// </summary>
		public void DrawLines(params Vector3[] points)
		{
			GL.PushMatrix();
			if (dmat== null)
			{
				dmat = new Material(Shader.Find("Painter/Diffuse"));
				dmat.color = Color.green;
			}
			// The pass is set before GL.Begin so the immediate-mode vertices render with this
			// material's shader.
			dmat.SetPass(0);
			GL.Begin(GL.LINES);
			for (int i = 0;i< points.Length;i+=2)
			{
				GL.Vertex3(points[i].x,points[i].y,points[i].z);
				GL.Vertex3(points[i+1].x,points[i+1].y,points[i+1].z);
			}
			GL.End();
			GL.PopMatrix();
			GL.InvalidateState();
		}
		
		/// <summary>
		/// points[0] is the centre and points[1] a rim point; the radius uses only their x and y
		/// difference, and every vertex is emitted at z = 0.
		/// </summary>
		public void DrawCircle(params Vector3[] points)
		{
			float radius = Mathf.Sqrt(Mathf.Pow(points[1].x - points[0].x,2) + Mathf.Pow(points[1].y - points[0].y,2));

			GL.PushMatrix();
			if (dmat== null)
			{
				dmat = new Material(Shader.Find("Painter/Diffuse"));
				dmat.color = Color.green;
			}
			dmat.SetPass(0);
			// GL.LINES joins vertices two at a time, so the 100 rim vertices form 50 chords (0–1,
			// 2–3, …) with an open gap after each one.
			GL.Begin(GL.LINES);
			for(int i = 0;i< 100;i++)
			{
				float angle = i * 2 * Mathf.PI / 100;
				GL.Vertex3(points[0].x + Mathf.Cos(angle) * radius, points[0].y + Mathf.Sin(angle) * radius, 0 );
			}
			GL.End();							
			GL.PopMatrix();
			GL.InvalidateState();
		}

		/// <summary>
		/// Midpoint circle: p walks one octant from the top while x shrinks, and each step plots
		/// the eight mirrored points. For r = 5 the loop runs p = 0..4 (ceil(5/√2) = 4) and plots
		/// octant offsets (0,5), (1,5), (2,5), (3,4), (4,3).
		/// </summary>
		public void Circle(Texture2D tex, int cx, int cy, int r, Color col)
		{
			int x = r;
			float d = -r;
			
			float i = Mathf.Ceil(r/Mathf.Sqrt(2));
			
			for(int p = 0;p <= i; p++)
			{
				tex.SetPixel(cx + p, cy + x, col);
				tex.SetPixel(cx + p, cy - x, col);
				tex.SetPixel(cx - p, cy + x, col);
				tex.SetPixel(cx - p, cy - x, col);

				tex.SetPixel(cx + x, cy + p, col);
				tex.SetPixel(cx - x, cy + p, col);
				tex.SetPixel(cx + x, cy - p, col);
				tex.SetPixel(cx - x, cy - p, col);

				// d holds the running error against the true circle; once it turns positive the
				// point has drifted outside, so x steps inward. x-- uses the old x in the
				// correction before decrementing.
				d += (2 * p) + 1;
				if(d > 0) d += 2 - (2 * x--);
			}
			tex.Apply();
		}
		
		/// <summary>
		/// The point count grows with the square root of the radius: r = 25 gives 10 × 5 = 50 rim
		/// pixels.
		/// </summary>
		public void DrawCircle(Texture2D tex, int cx, int cy, int r, Color col)	{
		int n = (int) (10 * Mathf.Sqrt(r));
		DrawCircle(tex,cx, cy, r, n, col);
		}
		
		/// <summary>
		/// Cos and sin of the step angle are computed once, and each pass rotates (x, y) by that
		/// angle with the 2×2 rotation matrix, so no trig runs per point. Only isolated pixels are
		/// plotted, and the int casts truncate toward zero.
		/// </summary>
		public void DrawCircle(Texture2D tex, int cx, int cy, int r,int num_segments, Color col)
		{
			
			// The constant is 2π, so one full turn is split into num_segments equal steps.
			float theta =(float) (6.28318531/num_segments);
			float c = Mathf.Cos(theta);
			float s = Mathf.Sin(theta);
			float temp;
			
			float x = r;//we start at angle = 0 
			float y = 0; 
			
			for(int ii = 0; ii < num_segments; ii++) 
			{ 
				//apply the rotation matrix
				tex.SetPixel((int)(x + cx), (int)(y + cy) ,col);
				
				temp = x;
				x = c * x - s * y;
				y = s * temp + c * y;
			}
			tex.Apply();
		}
		
		/// <summary>
		/// Uses three times the outline's density of spokes so adjacent spokes close the interior:
		/// r = 16 gives 30 × 4 = 120 spokes.
		/// </summary>
		public void FilledCircle(Texture2D tex, int cx, int cy, int r, Color col, Color fill)
		{
			int n = (int) (30 * Mathf.Sqrt(r));

			float theta =(float) (6.28318531/n);
			float c = Mathf.Cos(theta);
			float s = Mathf.Sin(theta);

			float temp;

			// Spokes stop at r - 1 so the outline drawn afterwards at radius r keeps the border
			// colour.
			float x = r-1;//we start at angle = 0 
			float y = 0; 

			for(int ii = 0; ii < n; ii++) 
			{
				// Line never calls Apply; the closing DrawCircle call applies the spokes and the
				// border together.
				Line(cx,cy,(int)(x + cx), (int)(y + cy),fill,tex);

				temp = x;
				x = c * x - s * y;
				y = s * temp + c * y;
			}
			// The outline reuses the spoke count n, so the rim and the fill are sampled at the
			// same angles.
			DrawCircle(tex,cx,cy,r,n,col);
		}
		
		/// <summary>
		/// Array version of DrawCircle: it writes into colors, laid out row-major with the texture
		/// width. Points outside the texture are skipped.
		/// </summary>
		void DrawCircleToArray(Texture2D tex, int cx, int cy, int r,int num_segments, Color col, Color[] colors)
		{
			float theta = 6.283185f / num_segments;
			float c = Mathf.Cos(theta);
			float s = Mathf.Sin(theta);
			float temp;
			
			float x = r;//we start at angle = 0 
			float y = 0; 
			
			int width = tex.width;
			
			for(int ii = 0; ii < num_segments; ii++) 
			{
				//apply the rotation matrix
				int k = (int)( x + cx) + ( (int)(y + cy) * width);
				// The column test stops a point just off the left or right edge from wrapping into
				// a neighbouring row: with width 512, x = -1 and y = 10 give k = 5119, a valid
				// index that is really the last pixel of row 9.
				if(k < colors.Length && k >= 0 && (int)( x + cx) >= 0 && (int)( x + cx) < width)
				colors[k] = col;
				
				temp = x;
				x = c * x - s * y;
				y = s * temp + c * y;
			}
		}
		/// <summary>
		/// Same spoke-and-outline fill as FilledCircle, but it writes only into colors; the caller
		/// must write the array back to the texture.
		/// </summary>
		void FilledCircleToArray(Texture2D tex, int cx, int cy, int r, Color col, Color fill, Color[] colors)
		{
			int n = (int) (30 * Mathf.Sqrt(r));
			
			float theta = 6.283185f / n;
			float c = Mathf.Cos(theta);
			float s = Mathf.Sin(theta);
			
			float temp;
			
			float x = r-1;//we start at angle = 0 
			float y = 0; 
			
			for(int ii = 0; ii < n; ii++) 
			{
				LineToArray(cx,cy,(int)(x + cx), (int)(y + cy),fill,tex, colors);
				
				temp = x;
				x = c * x - s * y;
				y = s * temp + c * y;
			}
			DrawCircleToArray(tex,cx,cy,r,n,col,colors);
		}
		
		
		
		/// <summary>
		/// DDA line: steps is the larger of |dx| and |dy|, so each step moves at most one pixel on
		/// either axis. With dx = 6 and dy = 3: steps = 6, xStep = 1, yStep = 0.5. If both endpoints
		/// match, steps is 0, the loop is skipped and only the start pixel is written.
		/// </summary>
		public void DrawLine(int x1,int y1,int x2,int y2,Color color,Texture2D Image)
		{
			
			float x,y,xStep,yStep;
			float dx = x2-x1;
			float dy = y2-y1;
			int k,steps;
			
			if (Mathf.Abs (dx) > Mathf.Abs (dy))
				steps = (int)Mathf.Abs(dx);
			else
				steps = (int)Mathf.Abs(dy);
			
			xStep = dx / steps;
			yStep = dy / steps;
			
			x = x1;
			y = y1;
			// Input is in GUI coordinates (y grows downward, offset by texRect), so y is flipped
			// against texture.height - 1 to match the texture's bottom-up rows.
			Image.SetPixel((int)(x-texRect.xMin),texture.height-1-(int)(y-texRect.yMin),color);
			for (k=1;k<=steps;k++)
			{
				x+=xStep;
				y+=yStep;
				Image.SetPixel((int)(x-texRect.xMin),texture.height-1-(int)(y-texRect.yMin),color);
			}
			
			Image.Apply();
		}
		/// <summary>
		/// Stamps a filled circle of radius size at every DDA step from the first point to the
		/// second, all into one pixel array. Going from (10,10) to (14,12) takes 4 steps and so 5
		/// stamps, with one upload at the end instead of one per stamp.
		/// </summary>
		public void DrawBrush(int x1,int y1,int x2,int y2, Color color, Texture2D Image, int size)
		{
			
			float x,y,xStep,yStep;
			float dx = x2-x1;
			float dy = y2-y1;
			int k,steps;
			
			if (Mathf.Abs (dx) > Mathf.Abs (dy))
				steps = (int)Mathf.Abs(dx);
			else
				steps = (int)Mathf.Abs(dy);
			
			xStep = dx / steps;
			yStep = dy / steps;
			
			x = x1;
			y = y1;

			Color [] colors = Image.GetPixels();
			// Stamp centres go through the same GUI-to-texture conversion as DrawLine: subtract
			// texRect's origin, then flip y against texture.height - 1.
			FilledCircleToArray(Image,(int)(x-texRect.xMin),texture.height-1-(int)(y-texRect.yMin),size,color,color,colors);
			for (k=1;k<=steps;k++)
			{
				x+=xStep;
				y+=yStep;
				FilledCircleToArray(Image,(int)(x-texRect.xMin),texture.height-1-(int)(y-texRect.yMin),size,color,color,colors);
			}
			Image.SetPixels(colors);
			Image.Apply();
		}
		
		/// <summary>
		/// Outlines in the color field. The texture argument is the draw target, while DrawLine
		/// still flips y with the texture field's height, so both should be the same size.
		/// </summary>
		public void DrawTriangle(int x1,int y1,int x2,int y2,int x3,int y3, Texture2D texture)
		{
			DrawLine(x1,y1,x2,y2,color,texture);
			DrawLine(x2,y2,x3,y3,color,texture);
			DrawLine(x1,y1,x3,y3,color,texture);
		}
		
		/// <summary>
		/// (x1, y1) and (x2, y2) are opposite corners in GUI coordinates; the four edges are drawn
		/// into the texture field.
		/// </summary>
		public void DrawRectangle(int x1,int y1,int x2,int y2, Color color)
		{
			DrawLine(x1,y1,x2,y1,color,texture);
			DrawLine(x2,y1,x2,y2,color,texture);
			DrawLine(x2,y2,x1,y2,color,texture);
			DrawLine(x1,y2,x1,y1,color,texture);
		}
		
		/// <summary>
		/// Queue-based span fill: each dequeued seed is filled to the right and then to the left
		/// along its row, and every matching pixel above or below a filled one is queued as a new
		/// seed. aX and aY are texture pixel coordinates and must lie inside the texture.
		/// </summary>
		public void FloodFillArea(Texture2D aTex, int aX, int aY, Color aFillColor)
		{
			int w = aTex.width;
			int h = aTex.height;
			Color[] colors = aTex.GetPixels();
			
			// The colour under the seed decides which pixels belong to the region.
			Color oldColor = colors[aX + aY * w];
			
			Queue queue = new Queue(); // create a queue
			queue.Enqueue(new Vector3(aX, aY, 0)); // and enqueue the first node
			
			// while there is another node on the queue process it
			while (queue.Count > 0)
			{
				// The Vector3 only carries the pixel's x and y; z is unused.
				Vector3 n = (Vector3) queue.Dequeue(); // Using Vector3 to store (x, y)
				// go right until edge hit
				for (int i = (int)n.x; i < w; i++)
				{
					Color nextColor = colors[i + (int)n.y * w];
					// Stops at a differing colour or at an already-filled pixel. When the fill
					// colour equals the old colour, this breaks on the seed itself, so the texture
					// is left as it was instead of refilling without end.
					if (nextColor != oldColor || nextColor == aFillColor) break;
					colors[i + (int)n.y * w] = aFillColor;
					// when row above is the same color add it to the queue and don't process it.
					if (n.y + 1 < h)
					{
						// Adding w moves one row up in the row-major array (y + 1). A pixel may be
						// queued more than once, but a later copy stops at once because it is
						// already filled.
						nextColor = colors[i + (int)n.y * w + w];
						if (nextColor == oldColor && nextColor != aFillColor)
							queue.Enqueue(new Vector3(i, n.y + 1 ));
					}				
					//process node below
					if (n.y - 1 >= 0)
					{
						nextColor = colors[i + (int)n.y * w - w];
						if (nextColor == oldColor && nextColor != aFillColor)
							queue.Enqueue(new Vector3(i, n.y - 1));
					}
				}
				//now recheck for nodes to the left
				for (int i = (int)n.x - 1; i >= 0; i--)
				{
					Color nextColor = colors[i + (int)n.y * w];
					if (nextColor != oldColor || nextColor == aFillColor) break;
					colors[i + (int)n.y * w] = aFillColor;
					// when row above is the same color add it to the queue and don't process it. 
					if (n.y + 1 < h)
					{
						nextColor = colors[i + (int)n.y * w + w];
						if (nextColor == oldColor && nextColor != aFillColor)
							queue.Enqueue(new Vector3(i, n.y + 1));
					}			
					//process node below
					if (n.y - 1 >= 0)
					{
						nextColor = colors[i + (int)n.y * w - w];
						if (nextColor == oldColor && nextColor != aFillColor)
							queue.Enqueue(new Vector3(i, n.y - 1));
					}
				}			
			}
			// All changes go back in one SetPixels and Apply after the queue empties.
			aTex.SetPixels(colors);			
			aTex.Apply();			
			
		}
		
		/// <summary>
		/// Copies Image over tex with Image's bottom-left at MousePosition, in texture pixels.
		/// There is no bounds test, so the whole image must fit inside tex.
		/// </summary>
		public void PaintTexture(Texture2D Image, Texture2D tex, Vector2 MousePosition, float size)
		{
			int X1 = (int)MousePosition.x;
			int Y1 = (int)MousePosition.y;
			
			Color [] colors = tex.GetPixels();
			Color [] res= Image.GetPixels();

			for(int x = 0;x < Image.width; x++)
			{
				for(int y = 0; y < Image.height;y++)
				{
					colors[(Y1 + y)*tex.width + X1 + x] = res[y*Image.width + x];
				}
			}
			
			tex.SetPixels(colors);
			tex.Apply();
		}
		
		/// <summary>
		/// Same copy as PaintTexture but into the caller's array, which it returns; tex only
		/// supplies the row width.
		/// </summary>
		public Color[] PaintTextureToArray(Color [] colors, Color [] brushColors, Texture2D Image, Texture2D tex, Vector2 MousePosition, float size)
		{
			int X1 = (int)MousePosition.x;
			int Y1 = (int)MousePosition.y;
			
			for(int x = 0;x < Image.width; x++)
			{
				for(int y = 0; y < Image.height;y++)
				{
					colors[(Y1 + y)*tex.width + X1 + x] = brushColors[y*Image.width + x];
				}
			}
			
			return colors;
		}
		
		/// <summary>
		/// Stamps the brush image at each DDA step between the two GUI points. Each stamp's
		/// bottom-left is the point moved by texRect's origin and flipped against texture.height,
		/// then everything is written back once.
		/// </summary>
		public void DrawTextureBrush(int x1,int y1,int x2,int y2, Texture2D tex, Texture2D Image, int size)
		{
			
			float x,y,xStep,yStep;
			float dx = x2-x1;
			float dy = y2-y1;
			int k,steps;
			
			if (Mathf.Abs (dx) > Mathf.Abs (dy))
				steps = (int)Mathf.Abs(dx);
			else
				steps = (int)Mathf.Abs(dy);
			
			xStep = dx / steps;
			yStep = dy / steps;
			
			x = x1;
			y = y1;
			
			Color[] colors = tex.GetPixels();
			Color[] Imagecolors = Image.GetPixels();

			colors = PaintTextureToArray(colors, Imagecolors,Image,tex,new Vector2(x-texRect.xMin,texture.height-(y-texRect.yMin)),size);
			for (k=1;k<=steps;k++)
			{
				x+=xStep;
				y+=yStep;
				colors = PaintTextureToArray(colors, Imagecolors,Image,tex,new Vector2(x-texRect.xMin,texture.height-(y-texRect.yMin)),size);
			}
			tex.SetPixels(colors);
			tex.Apply();
		}
		
		
		/// <summary>
		/// Colour used by DrawTriangle; starts as opaque black.
		/// </summary>
		public Color color = new Color(0.0f,0.0f,0.0f,1.0f);
		public int size = 1;
		
		public bool texPanShow = true;
		public string func ="";
		
		/// <summary>
		/// True only when currentPosition lies inside texRect (edges included) and the live mouse
		/// position is inside container. The first test uses the stored field, so the caller must
		/// keep currentPosition up to date.
		/// </summary>
		public bool OnTexture()
		{
			if(currentPosition.x < texRect.xMin || currentPosition.x > texRect.xMax || currentPosition.y < texRect.yMin || currentPosition.y > texRect.yMax)
				return false;
			else
			{
				if(container.Contains(Event.current.mousePosition))
					return true;
				else return false;
			}
		}
		/// <summary>
		/// The texture's rectangle in GUI coordinates; the stroke methods subtract its origin from
		/// mouse positions to get pixel positions.
		/// </summary>
		public Rect texRect = new Rect(5,30,512,512);
		public Vector2 currentPosition;
		public Rect container;
		
		
		
		/// <summary>
		/// Flips y against texRect.yMax but passes x unchanged, so x must already be in texture
		/// pixels.
		/// </summary>
		public void Brush(Texture2D Image, int x,int y, Color col, float size)
		{
			FilledCircle(Image,x,(int)texRect.yMax-y,(int)size,col,col);
		}
		
		
		/// <summary>
		/// Float-centre twin of the rotation outline, used by the raycast painters, whose hit
		/// points are in texture pixels.
		/// </summary>
		public static void DrawCircle(float cx, float cy, float r, int num_segments, Texture2D image, Color cc)
		{
			
			float theta =(float) (6.28318531/num_segments);
			float c = Mathf.Cos(theta);
			float s = Mathf.Sin(theta);
			float temp;
			
			float x = r;//we start at angle = 0 
			float y = 0; 
			
			for(int ii = 0; ii < num_segments; ii++) 
			{ 
				//apply the rotation matrix
				image.SetPixel((int)(x + cx), (int)(y + cy) ,cc);
				
				temp = x;
				x = c * x - s * y;
				y = s * temp + c * y;
			}
			image.Apply();
		}
		
		/// <summary>
		/// Fills with spokes of length r - 1 and then draws the border at r, using the same segment
		/// count for both.
		/// </summary>
		public static void DrawCircle(float cx, float cy, float r, int num_segments, Texture2D image, Color FillColour, Color BorderColor)
		{
			float theta =(float) (6.28318531/num_segments);
			float c = Mathf.Cos(theta);
			float s = Mathf.Sin(theta);
			float temp;
			
			float x = r-1;//we start at angle = 0 
			float y = 0; 
			
			for(int ii = 0; ii < num_segments; ii++) 
			{
				Line((int)cx,(int)cy,(int)(x + cx), (int)(y + cy),FillColour,image);
				
				temp = x;
				x = c * x - s * y;
				y = s * temp + c * y;
			}
			DrawCircle(cx,cy,r,num_segments,image,BorderColor);
		}
		/// <summary>
		/// Blends Image, centred on the pixel the ray hits, into the hit object's main texture.
		/// hit.textureCoord is meaningful only when the collider is a MeshCollider, and it is
		/// scaled here from 0..1 to pixels.
		/// </summary>
		public  static void PaintTexture(Texture2D Image, Vector2 MousePosition, float size)
		{
			RaycastHit hit;
			Ray ray = HandleUtility.GUIPointToWorldRay(new Vector3(MousePosition.x,MousePosition.y,0));
			if (Physics.Raycast (ray, out hit))
			{
				Renderer rend = hit.collider.GetComponent<Renderer>();
				
				var tex2D = rend.sharedMaterial.mainTexture as Texture2D;
				
				Vector2 pixelUV = hit.textureCoord;
				pixelUV.x *= tex2D.width;
				pixelUV.y *= tex2D.height;
				
				int X1 = 0;
				int Y1 = 0;
				
				Color [] colors = tex2D.GetPixels();
				Color [] res= Image.GetPixels();
				// The reference colour is black when the brush's first pixel has zero grayscale
				// and white otherwise; it is the brush value that leaves the texture unchanged.
				Color check = res[0].grayscale == 0.0? Color.black : Color.white;
				
				// X1 and Y1 walk the brush array in step with the texture pixels under it,
				// restarting Y1 at each new column.
				for(int x = (int)pixelUV.x - Image.width/2;x < pixelUV.x + Image.width/2 - 1; x++)
				{
					for(int y = (int)pixelUV.y - Image.height/2; y < pixelUV.y + Image.height/2;y++)
					{
						int Index = y*tex2D.width + x;
						
						if(Index >=0 && Index < colors.Length && res.Length > Y1*Image.width + X1)
							res[Y1*Image.width + X1] = colors[Index] + res[Y1*Image.width + X1]-check;
						Y1++;
					}
					Y1 = 0;
					X1++;
				}
				
				// The blended block is written only when the whole stamp lies inside the texture;
				// otherwise it is discarded.
				if((int)pixelUV.x + Image.width/2 < tex2D.width && (int)pixelUV.x - Image.width/2 >= 0 && (int)pixelUV.y - Image.height/2 >= 0 && (int)pixelUV.y + Image.height/2 < tex2D.height)
				{
					tex2D.SetPixels((int)pixelUV.x - Image.width/2,(int)pixelUV.y - Image.height/2,Image.width,Image.height,res);
					tex2D.Apply();
				}
			}
		}
			
			
		/// <summary>
		/// Draws a circle of radius in texture pixels at the hit point: an outline when Fill is
		/// false, or a disc all in one colour when true, both with 500 segments.
		/// </summary>
		public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, Color color,float radius, bool Fill)
		{
			// Cast a ray from screen mouse position
			Ray cameraRay = HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x,NextPosition.y,0));
			RaycastHit hit;
			
			if(Physics.Raycast(cameraRay, out hit))
			{
				// Endpoint found: one that hit an object
				// Find a texture we can paint to
				Renderer rend = hit.collider.GetComponent<Renderer>();
				Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
				Vector2 CurrentPixel = hit.textureCoord;
				CurrentPixel.x *= tex.width;
				CurrentPixel.y *= tex.height;
				
				Vector2 LastPixel = LastPosition;
				LastPixel.x *= tex.width;
				LastPixel.y *= tex.height;

				if(!Fill)
					DrawCircle(CurrentPixel.x,CurrentPixel.y,radius,500, tex,color);
				else
					DrawCircle(CurrentPixel.x,CurrentPixel.y,radius,500, tex,color,color);
			}
		}
			/// <summary>
			/// Same raycast as above, drawing a disc with separate fill and border colours and 700
			/// segments.
			/// </summary>
			public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, Color Fillcolor,Color BorderColor,float radius)
			{
				// Cast a ray from screen mouse position
				Ray cameraRay = HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x,NextPosition.y,0));
				RaycastHit hit;
				
				if(Physics.Raycast(cameraRay, out hit))
				{
					// Endpoint found: one that hit an object
					// Find a texture we can paint to
					Renderer rend = hit.collider.GetComponent<Renderer>();
					Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
					Vector2 CurrentPixel = hit.textureCoord;
					CurrentPixel.x *= tex.width;
					CurrentPixel.y *= tex.height;
					
					Vector2 LastPixel = LastPosition;
					LastPixel.x *= tex.width;
					LastPixel.y *= tex.height;

					DrawCircle(CurrentPixel.x,CurrentPixel.y,radius,700, tex,Fillcolor,BorderColor);
				}
			}
		/// <summary>
		/// Draws a line from LastPosition to the hit pixel. LastPosition is scaled by the texture
		/// size, so it must be a 0..1 texture coordinate, while NextPosition is a GUI point.
		/// </summary>
		public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, Color color)
		{
			// Cast a ray from screen mouse position
			Ray cameraRay = HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x,NextPosition.y,0));
			RaycastHit hit;
			
			if(Physics.Raycast(cameraRay, out hit))
			{
				// Endpoint found: one that hit an object
				// Find a texture we can paint to
				Renderer rend = hit.collider.GetComponent<Renderer>();
				Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
				Vector2 CurrentPixel = hit.textureCoord;
				CurrentPixel.x *= tex.width;
				CurrentPixel.y *= tex.height;
				
				Vector2 LastPixel = LastPosition;
				LastPixel.x *= tex.width;
				LastPixel.y *= tex.height;
				
				// Line does not apply its changes, so the Apply that follows uploads them.
				Line((int)LastPixel.x,(int)LastPixel.y,(int)CurrentPixel.x,(int)CurrentPixel.y,color,tex);
				
				tex.Apply();
			}
		}
		
		/// <summary>
		/// Same as the colour overload, with the colour built from r, g and b (alpha 1).
		/// </summary>
		public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, float r, float g, float b)
		{
			// Cast a ray from screen mouse position
			Ray cameraRay = HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x,NextPosition.y,0));
			RaycastHit hit;
			
			if(Physics.Raycast(cameraRay, out hit))
			{
				// Endpoint found: one that hit an object
				// Find a texture we can paint to
				Renderer rend = hit.collider.GetComponent<Renderer>();
				Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
				Vector2 CurrentPixel = hit.textureCoord;
				CurrentPixel.x *= tex.width;
				CurrentPixel.y *= tex.height;
				
				Vector2 LastPixel = LastPosition;
				LastPixel.x *= tex.width;
				LastPixel.y *= tex.height;
				
				Color color = new Color(r,g,b);
				
				Line((int)LastPixel.x,(int)LastPixel.y,(int)CurrentPixel.x,(int)CurrentPixel.y,color,tex);
				
				tex.Apply();
			}
		}
		
		/// <summary>
		/// Same again, with an explicit alpha.
		/// </summary>
		public static void PaintColor(Vector2 LastPosition, Vector2 NextPosition, float r, float g, float b, float a)
		{
			// Cast a ray from screen mouse position
			Ray cameraRay = HandleUtility.GUIPointToWorldRay(new Vector3(NextPosition.x,NextPosition.y,0));
			RaycastHit hit;
			
			if(Physics.Raycast(cameraRay, out hit))
			{
				// Endpoint found: one that hit an object
				// Find a texture we can paint to
				Renderer rend = hit.collider.GetComponent<Renderer>();
				Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
				Vector2 CurrentPixel = hit.textureCoord;
				CurrentPixel.x *= tex.width;
				CurrentPixel.y *= tex.height;
				
				Vector2 LastPixel = LastPosition;
				LastPixel.x *= tex.width;
				LastPixel.y *= tex.height;
				
				Color color = new Color(r,g,b,a);
				
				Line((int)LastPixel.x,(int)LastPixel.y,(int)CurrentPixel.x,(int)CurrentPixel.y,color,tex);
				
				tex.Apply();
			}
		}
		
		
		/// <summary>
		/// DDA like DrawLine but in raw texture pixel coordinates, without the GUI offset or y
		/// flip, and without Apply.
		/// </summary>
		private static void Line(int x1,int y1,int x2,int y2,Color color,Texture2D Image)
		{
			float x,y,xStep,yStep;
			float dx = x2-x1;
			float dy = y2-y1;
			int k,steps;
			
			if (Mathf.Abs (dx) > Mathf.Abs (dy))
				steps = (int)Mathf.Abs(dx);
			else
				steps = (int)Mathf.Abs(dy);
			
			xStep = dx / steps;
			yStep = dy / steps;
			
			x = x1;
			y = y1;
			
			Image.SetPixel((int)x,(int)y,color);
			for (k=1;k<=steps;k++)
			{
				x+=xStep;
				y+=yStep;
				Image.SetPixel((int)x,(int)y,color);
			}
		}
		/// <summary>
		/// Array DDA: points outside the texture are skipped rather than thrown on.
		/// </summary>
		private static void LineToArray(int x1,int y1,int x2,int y2,Color color,Texture2D Image, Color[] colors)
		{
			float x,y,xStep,yStep;
			float dx = x2-x1;
			float dy = y2-y1;
			int k,steps;
			
			if (Mathf.Abs (dx) > Mathf.Abs (dy))
				steps = (int)Mathf.Abs(dx);
			else
				steps = (int)Mathf.Abs(dy);
			
			xStep = dx / steps;
			yStep = dy / steps;
			
			x = x1;
			y = y1;
			
			int width = Image.width;
			// The same row-wrap guard as DrawCircleToArray, applied to the start pixel.
			if((int)x + (int)y * width < colors.Length && (int)x + (int)y * width >= 0 && (int)x >= 0 && (int)x < width)
			colors[(int)x + (int)y * width] = color;
			for (k=1;k<=steps;k++)
			{
				x+=xStep;
				y+=yStep;
				int j = (int)x + (int)y * width;
				if(j < colors.Length && j >= 0 && (int)x >= 0 && (int)x < width)
				colors[j] = color;
			}
		}
		
		
		
		
		/// <summary>
		/// Same DDA as the Color overload, building an opaque colour for each pixel.
		/// </summary>
		private static void Line(int x1,int y1,int x2,int y2, float r, float g, float b,Texture2D Image)
		{
			float x,y,xStep,yStep;
			float dx = x2-x1;
			float dy = y2-y1;
			int k,steps;
			
			if (Mathf.Abs (dx) > Mathf.Abs (dy))
				steps = (int)Mathf.Abs(dx);
			else
				steps = (int)Mathf.Abs(dy);
			
			xStep = dx / steps;
			yStep = dy / steps;
			
			x = x1;
			y = y1;
			
			Image.SetPixel((int)x,(int)y,new Color(r,g,b));
			for (k=1;k<=steps;k++)
			{
				x+=xStep;
				y+=yStep;
				Image.SetPixel((int)x,(int)y,new Color(r,g,b));
			}
		}
		
		/// <summary>
		/// Same DDA, with alpha included in the built colour.
		/// </summary>
		private static void Line(int x1,int y1,int x2,int y2, float r, float g, float b, float a,Texture2D Image)
		{
			float x,y,xStep,yStep;
			float dx = x2-x1;
			float dy = y2-y1;
			int k,steps;
			
			if (Mathf.Abs (dx) > Mathf.Abs (dy))
				steps = (int)Mathf.Abs(dx);
			else
				steps = (int)Mathf.Abs(dy);
			
			xStep = dx / steps;
			yStep = dy / steps;
			
			x = x1;
			y = y1;
			
			Image.SetPixel((int)x,(int)y,new Color(r,g,b,a));
			for (k=1;k<=steps;k++)
			{
				x+=xStep;
				y+=yStep;
				Image.SetPixel((int)x,(int)y,new Color(r,g,b,a));
			}
		}
		
		
		
		
		
		
		/// <summary>
		/// Scales every channel, alpha included, by 255 into a new array; the values stay floats
		/// and are not rounded.
		/// </summary>
		public static Color[] ConvertTo8Bit(Texture2D t)
		{
			Color[] colors = t.GetPixels();
			for(int i = 0; i < colors.Length;i++)
			{
				colors[i] *= 255;
			}
			
			return colors;
		}
		
		/// <summary>
		/// Divides by 255 into a new array and forces alpha to 1, so a round trip with
		/// ConvertTo8Bit gives back the RGB (0.5 → 127.5 → 0.5) with alpha made opaque.
		/// </summary>
		public static Color[] ConvertFrom8Bit(Color [] t)
		{
			Color[] colors = new Color[t.Length];
			for(int i = 0; i < colors.Length;i++)
			{
				colors[i] = t[i]/255;
				colors[i].a = 1.0f;
			}
			
			return colors;
		}
		
	}
}
