using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The pointer and keyboard commands: the user's mouse and keys, fed to the engine's Input with
/// frames run between the steps so the scripts see each one as Unity would deliver it.
/// </summary>
public static class Pointer
{
    /// <summary>A drag moves the pointer at most this many pixels a frame, over ten frames at least.</summary>
    const float DragStep = 2;

    /// <summary>Runs a pointer or keyboard command; false when the command is not one of these.</summary>
    public static bool Handle(string command, string rest)
    {
        switch (command)
        {
            case "click": Click(rest); return true;
            case "drag": Drag(rest); return true;
            case "point":
                float[] p = Numbers(rest, 2);
                if (p != null) { Input.SetMouse(new Vector2(p[0], p[1])); Engine.Step(); }
                return true;
            case "down": Input.Press(0); Engine.Step(); return true;
            case "up": Input.Release(0); Engine.Step(); return true;
            case "hold": foreach (KeyCode k in Keys(rest)) Input.HoldKey(k); Engine.Step(); return true;
            case "release": foreach (KeyCode k in Keys(rest)) Input.ReleaseKey(k); Engine.Step(); return true;
            case "key":
                KeyCode[] keys = Keys(rest);
                foreach (KeyCode k in keys) Input.HoldKey(k);
                Engine.Step();
                foreach (KeyCode k in keys.Reverse()) Input.ReleaseKey(k);
                Engine.Step();
                return true;
        }
        return false;
    }

    /// <summary>A UI button is pressed; a 3D object gets the pointer onto it, a press and a release.</summary>
    static void Click(string path)
    {
        GameObject g = Find(path);
        if (g == null) return;
        Button b = g.GetComponent<Button>();
        if (b != null) { b.Press(); return; }
        if (!MoveOnto(g, true)) return;
        Input.Press(0); Engine.Step();
        Input.Release(0); Engine.Step();
    }

    /// <summary>
    /// "drag object dx dy": press on the object, move by dx, dy pixels a little each frame (as a hand
    /// does, so a thin handle is still under the pointer on the first frames of the drag), release.
    /// </summary>
    static void Drag(string rest)
    {
        string[] w = rest.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] d = w.Length > 2 ? Numbers(w[w.Length - 2] + " " + w[w.Length - 1], 2) : null;
        if (d == null) { Console.WriteLine("drag <object> <dx> <dy>"); return; }
        GameObject g = Find(string.Join(" ", w.Take(w.Length - 2)));
        if (g == null || !MoveOnto(g, false)) return;
        Vector2 start = Input.mousePosition;
        Input.Press(0); Engine.Step();
        Vector2 move = new Vector2(d[0], d[1]);
        int frames = Math.Max(10, Mathf.CeilToInt(move.magnitude / DragStep));
        for (int i = 1; i <= frames; i++)
        {
            Input.SetMouse(start + move * ((float)i / frames));
            Engine.Step();
        }
        Input.Release(0); Engine.Step();
    }

    /// <summary>A loaded shape by its file name (as its row in the file list shows it), or the object by name or path.</summary>
    static GameObject Find(string name)
    {
        foreach (var shape in SharedShapes._shapesGo)
            if (System.IO.Path.GetFileName(shape.Key) == name && shape.Value) return shape.Value;
        return Commands.Find(name);
    }

    /// <summary>
    /// Puts the pointer on a point of the object that a camera sees in front of everything else and
    /// that no UI covers (its bounds' centre, else a triangle's centre of its collider), then runs a
    /// frame so it is entered. For a click, a point where nothing else lies on the line of sight comes
    /// first: the program may hand a click to another object along it (the gizmo inside a shape). A
    /// drag keeps the first point seen: its target is picked again a little further on.
    /// </summary>
    static bool MoveOnto(GameObject g, bool clear)
    {
        foreach (bool alone in clear ? new[] { true, false } : new[] { false })
        foreach (Vector3 world in Candidates(g))
            foreach (Camera cam in Camera.allCameras.OrderByDescending(c => c.depth))
            {
                Vector3 s = cam.WorldToScreenPoint(world);
                if (s.z <= cam.nearClipPlane || !cam.pixelRect.Contains(s) || MouseMessages.ObjectAt(s) != g) continue;
                if (alone && Physics.RaycastAll(cam.ScreenPointToRay(s), cam.farClipPlane).Any(h => h.collider.gameObject != g)) continue;
                Vector2 before = Input.mousePosition;
                Input.SetMouse(s);
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) { Input.SetMouse(before); continue; }
                Engine.Step();
                return true;
            }
        Console.WriteLine("not under the pointer anywhere: " + g.name);
        return false;
    }

    static System.Collections.Generic.IEnumerable<Vector3> Candidates(GameObject g)
    {
        Renderer r = g.GetComponent<Renderer>();
        if (r != null) yield return r.bounds.center;
        Mesh m = g.GetComponent<MeshCollider>()?.sharedMesh;
        if (m == null) yield break;
        Vector3[] v = m.vertices;
        int[] t = m.triangles;
        Matrix4x4 w = g.transform.localToWorldMatrix;
        for (int i = 0; i + 2 < t.Length; i += 3)
            yield return w.MultiplyPoint3x4((v[t[i]] + v[t[i + 1]] + v[t[i + 2]]) / 3);
    }

    static float[] Numbers(string text, int count)
    {
        string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var res = new float[count];
        if (parts.Length != count || Enumerable.Range(0, count).Any(i => !float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out res[i])))
        {
            Console.WriteLine("expected " + count + " numbers: " + text);
            return null;
        }
        return res;
    }

    /// <summary>"ctrl+z" → LeftControl, Z; shift, ctrl, alt, cmd name the left keys, others are KeyCode names.</summary>
    static KeyCode[] Keys(string text)
    {
        return text.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(k =>
        {
            switch (k.ToLowerInvariant())
            {
                case "shift": return KeyCode.LeftShift;
                case "ctrl": case "control": return KeyCode.LeftControl;
                case "alt": return KeyCode.LeftAlt;
                case "cmd": return KeyCode.LeftCommand;
                case "enter": return KeyCode.Return;
                case "del": return KeyCode.Delete;
                case "esc": return KeyCode.Escape;
            }
            if (Enum.TryParse(k, true, out KeyCode c)) return c;
            Console.WriteLine("unknown key: " + k);
            return KeyCode.None;
        }).Where(c => c != KeyCode.None).ToArray();
    }
}
