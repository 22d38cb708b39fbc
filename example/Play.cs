using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The host's input: each line is one frame, or N frames with a leading count: "[N] TOKEN...".
/// Tokens are KeyCode names held (W, A, S, D, Space, LeftShift, B, T, Mouse0, Mouse1 ...),
/// look:X,Y (mouse movement each frame), wheel:V and "click NAME" (on the first of the frames) and show
/// (prints the screen after the frames; a line of show alone runs no frame).
/// </summary>
public static class Play
{
    /// <summary>Registers the scenes and loads the menu, as the player does at start.</summary>
    public static void Start()
    {
        Host.Reset();
        Scenes.Register();
        Host.LoadScene(0);
    }

    public static void Line(string line, Action<string> print)
    {
        var tokens = new List<string>(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        int frames = 1;
        if (tokens.Count > 0 && int.TryParse(tokens[0], out int n))
        {
            frames = n;
            tokens.RemoveAt(0);
        }

        var input = new FrameInput();
        bool show = false;
        for (int i = 0; i < tokens.Count; i++)
        {
            string t = tokens[i];
            if (t == "show") show = true;
            else if (t == "click" && i + 1 < tokens.Count) input.clicks.Add(tokens[++i]);
            else if (t.StartsWith("look:")) input.mouseDelta = ParseVector(t.Substring(5));
            else if (t.StartsWith("wheel:")) input.wheel = float.Parse(t.Substring(6), CultureInfo.InvariantCulture);
            else if (Enum.TryParse(t, out KeyCode key)) input.keys.Add(key);
            else print($"(unknown input '{t}')\n");
        }

        if (!(show && tokens.Count == 1))
        {
            for (int f = 0; f < frames && !Host.QuitRequested; f++)
            {
                Host.Frame(input);
                if (f == 0)
                {
                    // The click and the wheel belong to the first frame; keys and mouse movement go on.
                    var held = new FrameInput { mouseDelta = input.mouseDelta };
                    held.keys.UnionWith(input.keys);
                    input = held;
                }
            }
        }

        if (show) print(Host.Render());
    }

    static Vector2 ParseVector(string text)
    {
        string[] parts = text.Split(',');
        return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture),
            float.Parse(parts[1], CultureInfo.InvariantCulture));
    }
}
