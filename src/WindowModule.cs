/*
 * Provides custom window controls through the Window class: close, a maximize toggle, minimize,
 * dragging by the top strip and resizing from the bottom-right corner. The window has a minimum
 * size of 700 by 400. OnGUI runs for every GUI event and starts or ends drag and resize operations
 * on left mouse presses and releases. It also swaps the cursor while the pointer is over the
 * resize corner.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class WindowModule : MonoBehaviour
{
    public Texture2D DefaultCursor = null;
    public Texture2D VerticalCursor = null;
    public Texture2D HorizontalCursor = null;
    public Texture2D DiagonalLeftCursor = null;
    public Texture2D DiagonalRightCursor = null;

    public Text text;
    public bool showText;
    /// <summary>
    /// Set to 4 while the cursor is over the resize corner, and reset to -1 otherwise.
    /// </summary>
    int CursorID = -1;//1-vertical, 2-horizontal, 3-diagonalLEFT, 4-diagonalRIGHT

    public void Close()
    {
        Window.Exit();

        // Clears the UI selection so the pressed button does not stay highlighted.
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void Maximize()
    {
        if (Window.IsMaximized())
            Window.UnMaximize();
        else
            Window.Maximize();
        
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void Minimize()
    {
        Window.Minimize();

        EventSystem.current.SetSelectedGameObject(null);
    }

    void OnGUI()
    {
        // The top 31 pixels act as a title bar. A left press starts moving the window, and a left
        // release, or finding the button no longer held during a move, ends it.
        if (new Rect(0, 0, Screen.width, 31f).Contains(Event.current.mousePosition))
        {
            if (Event.current.type == EventType.MouseDown && Event.current.button == 0)
                Window.GrabStart();
            if ((Event.current.type == EventType.MouseUp && Event.current.button == 0) || (Window.MoveWindow && !Input.GetKey(KeyCode.Mouse0)))
                Window.GrabEnd();
        }

        // A 20-pixel square in the bottom-right corner, where the diagonal cursor gets its hotspot
        // at (20, 20).
        if (new Rect(Screen.width - 20, Screen.height - 20, 20, 20).Contains(Event.current.mousePosition))
        {
            Cursor.SetCursor(DiagonalRightCursor, new Vector2(20, 20), CursorMode.Auto);
            CursorID = 4;

            if (Event.current.type == EventType.MouseDown && Event.current.button == 0)
                Window.ResizeDownRightStart();
        }
        else
        {
            Cursor.SetCursor(DefaultCursor, Vector2.zero, CursorMode.Auto);
        }


        // A left release anywhere, or the button no longer held during a move, ends a resize and
        // clears CursorID.
        if ((Event.current.type == EventType.MouseUp && Event.current.button == 0) || (Window.MoveWindow && !Input.GetKey(KeyCode.Mouse0)))
        {
            CursorID = -1;
            Window.ResizeDownRightEnd();
        }

        if (CursorID == 4)
        {
            return;
        }

        if (CursorID == 5)
        {
            return;
        }

        CursorID = -1;
    }

    void Start()
    {
        Window.SetMinWidth(700);
        Window.SetMinHeight(400);
    }

    void Update()
    {
        // Debug readout, rebuilt every frame only while showText is set.
        if (showText)
            text.text = "Current Resolution: " + Screen.currentResolution + "\nWindow Is Maximized: " + Window.IsMaximized() + "\nWindow Max Rect: " + Window.Maximized + "\nWindow Res: " + Window.GetRect();
    }
}
