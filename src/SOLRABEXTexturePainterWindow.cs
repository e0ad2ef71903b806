/*
 * Opens an editor window whose OnGUI runs PainterEditor's canvas input handling and drawing on
 * every pass. It also hooks a Scene view callback, so that in Object paint mode scene input goes
 * to PainterEditor. The three Init overloads differ in what they set on PainterEditor's static
 * state: nothing, the edited texture, or the edited texture (only when it is not null) plus the
 * background texture and the draw-on-top flag. Each overload calls Initialize before Show so the
 * scene handler is registered.
 */
using UnityEngine;
using UnityEditor;
using GameDrawEditor;

public class SOLRABEXTexturePainterWindow : EditorWindow
{
    [MenuItem("GameDraw/Texture Painting", priority = 24)]
    public static void Init()
    {
        SOLRABEXTexturePainterWindow window = (SOLRABEXTexturePainterWindow)EditorWindow.GetWindow(typeof(SOLRABEXTexturePainterWindow));
        window.position = new Rect(Screen.width / 2, Screen.height / 2, 600, 600);
        window.wantsMouseMove = false;
        window.Initialize();
        window.Show();
    }

    public static void Init(Texture2D texture)
    {
        SOLRABEXTexturePainterWindow window = (SOLRABEXTexturePainterWindow)EditorWindow.GetWindow(typeof(SOLRABEXTexturePainterWindow));
        window.wantsMouseMove = false;
        window.Initialize();
        PainterEditor.editedTexture = texture;
        window.Show();
    }

    public static void Init(Texture2D texture, Texture2D bgTexture, bool drawOnTop = false)
    {
        SOLRABEXTexturePainterWindow window = (SOLRABEXTexturePainterWindow)EditorWindow.GetWindow(typeof(SOLRABEXTexturePainterWindow));
        window.wantsMouseMove = false;
        window.Initialize();
        if (texture != null)
        {
            PainterEditor.editedTexture = texture;
        }
        PainterEditor.bgTexture = bgTexture;
        PainterEditor.drawOnTop = drawOnTop;
        window.Show();
    }

    public void Initialize()
    {
        // Removing first keeps one handler however often Init is called.
        SceneView.onSceneGUIDelegate -= OnSceneGUI;
        SceneView.onSceneGUIDelegate += OnSceneGUI;
    }

    public void OnDisable()
    {
        // Only this window's handler goes; other tools keep theirs.
        SceneView.onSceneGUIDelegate -= OnSceneGUI;
    }

    public void OnGUI()
    {
        PainterEditor.CanvasEventHandling();
        PainterEditor.Draw(position);

        // Marking the window dirty and calling Repaint on every pass keeps the canvas redrawing
        // continuously, not only after input.
        EditorUtility.SetDirty(this);
        Repaint();
    }

    public void OnSceneGUI(SceneView view)
    {
        if (PainterEditor.mode == PainterEditor.PaintMode.Object)
        {
            // A passive default control makes this handler the fallback for scene clicks, so
            // painting does not select other objects.
            HandleUtility.AddDefaultControl(GUIUtility.GetControlID(GetHashCode(), FocusType.Passive));
            PainterEditor.HandleObjectDrawing();
        }
    }
}
