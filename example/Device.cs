using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Runs device lines, one command a line:
///   move X Y | down B | up B | click X Y | key NAME | hold NAME | release NAME | type TEXT
///   scroll STEPS | press PATH | size W H | frames N | wait SECONDS | dump | quit
/// Coordinates are screen pixels from the bottom-left; B is left, right or middle (or 0, 1, 2);
/// NAME is a KeyCode name. Each command runs the frames it needs (a click: down and up in two frames).
/// </summary>
public static class Device
{
    public static TextWriter Output = Console.Out;

    /// <summary>Runs one line; false when the line is "quit".</summary>
    public static bool Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return true;
        int space = line.IndexOf(' ');
        string cmd = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (cmd)
        {
            case "move": Move(F(args[0]), F(args[1])); break;
            case "down": Input.SetMouseButton(Button(args[0]), true); Engine.RunFrame(); break;
            case "up": Input.SetMouseButton(Button(args[0]), false); Engine.RunFrame(); break;
            case "click": Click(F(args[0]), F(args[1]), args.Length > 2 ? Button(args[2]) : 0); break;
            case "key": Key(Parse(rest)); break;
            case "hold": Input.SetKey(Parse(rest), true); Engine.RunFrame(); break;
            case "release": Input.SetKey(Parse(rest), false); Engine.RunFrame(); break;
            case "type": Input.AddText(rest); Engine.RunFrame(); break;
            case "scroll": Input.SetScroll(F(args[0])); Engine.RunFrame(); break;
            case "press": Press(rest); break;
            case "size": Screen.SetResolution((int)F(args[0]), (int)F(args[1]), false); Engine.RunFrames(2); break;
            case "frames": Engine.RunFrames(int.Parse(args[0])); break;
            case "wait": Wait(F(args[0])); break;
            case "dump": Engine.Dump(Output); break;
            case "quit": return false;
            default: Output.WriteLine("unknown command: " + line); break;
        }
        return !Application.quitRequested;
    }

    public static void Move(float x, float y)
    {
        Input.SetMousePosition(x, y);
        Engine.RunFrame();
    }

    public static void Click(float x, float y, int button = 0)
    {
        Move(x, y);
        Input.SetMouseButton(button, true);
        Engine.RunFrame();
        Input.SetMouseButton(button, false);
        Engine.RunFrame();
    }

    public static void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.RunFrame();
        Input.SetKey(key, false);
        Engine.RunFrame();
    }

    /// <summary>
    /// Clicks the middle of the object at that path (its rect through its canvas's camera) as `click`
    /// does, and prints what covers it there when that is not the object or one of its children.
    /// </summary>
    public static void Press(string path)
    {
        var go = GameObject.Find(path);
        if (go == null) { Output.WriteLine("press: no active object " + path); return; }
        Vector2 p = ScreenPoint(go);
        var hits = new System.Collections.Generic.List<RaycastResult>();
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = p }, hits);
        if (hits.Count > 0 && !hits[0].gameObject.transform.IsChildOf(go.transform))
            Output.WriteLine("press: " + path + " is covered by " + PathOf(hits[0].gameObject.transform));
        Click(p.x, p.y);
    }

    public static Vector2 ScreenPoint(GameObject go)
    {
        var rt = go.GetComponent<RectTransform>();
        Vector3 world = rt != null ? rt.TransformPoint(rt.rect.center) : go.transform.position;
        var canvas = go.GetComponentInParent<Canvas>();
        Camera cam = null;
        if (canvas != null && canvas.rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
            cam = canvas.rootCanvas.worldCamera != null ? canvas.rootCanvas.worldCamera : Camera.main;
        else if (canvas == null) cam = Camera.main;
        return RectTransformUtility.WorldToScreenPoint(cam, world);
    }

    /// <summary>Runs frames for that long; web requests in flight are waited for in real time.</summary>
    public static void Wait(float seconds)
    {
        float end = Time.time + seconds;
        while (Time.time < end && !Application.quitRequested)
        {
            Engine.RunFrame();
            System.Threading.Thread.Sleep(1);
        }
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    static KeyCode Parse(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    static int Button(string b) => b switch { "left" => 0, "right" => 1, "middle" => 2, _ => int.Parse(b) };
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
