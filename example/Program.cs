// The example player: what Unity's editor does on Play. It registers the build list, builds the chosen scene
// with its inspector values, runs frames at a fixed time step and feeds them the commands read from stdin.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        // The scene is the first argument that neither starts with "--" nor follows "--seed"; with
        // no such argument it is "Entry". For example, "--seed 7 Board" skips "--seed" and "7" and
        // picks "Board".
        string scene = args.Where((a, i) => !a.StartsWith("--") && (i == 0 || args[i - 1] != "--seed")).FirstOrDefault() ?? "Entry";
        int seedAt = Array.IndexOf(args, "--seed");
        // The seed is applied only when a value follows "--seed". int.Parse throws on a value that
        // is not an integer, which ends the program before any scene loads.
        if (seedAt >= 0 && seedAt + 1 < args.Length) UnityEngine.Random.InitState(int.Parse(args[seedAt + 1]));

        // Registration fills UnityHost.BuildScenes, and the error message below lists that list,
        // so it has to run before the scene is looked up.
        Scenes.Register();
        int index = UnityHost.SceneIndex(scene);
        if (index < 0)
        {
            Console.Error.WriteLine($"Unknown scene '{scene}'. Scenes: {string.Join(", ", UnityHost.BuildScenes.Select(s => s.name))}");
            // Exit code 2 means the scene name was not registered; a normal stop returns 0.
            return 2;
        }

        UnityHost.LoadSceneNow(index);
        for (int i = 0; i < 5; i++) UnityHost.Frame();   // the scene's first frames: Start and start-up coroutines
        string line;
        // One stdin line may hold several commands separated by ';'. Each is trimmed and empty
        // pieces are dropped, so "key Space; ; wait 1" runs two commands. The loop ends at end of
        // input or once a command asks to quit.
        while (!UnityHost.QuitRequested && (line = Console.In.ReadLine()) != null)
            foreach (var command in line.Split(';').Select(c => c.Trim()).Where(c => c.Length > 0))
            {
                // Quit is checked before each command, so anything after "quit" on the same line
                // is skipped.
                if (UnityHost.QuitRequested) break;
                Console.WriteLine("> " + command);
                if (!Execute(command.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                    Console.WriteLine("? commands: key K | hold K | release K | click X Y | button NAME | wait S | screen | objects | quit");
            }
        PlayerPrefs.Save();
        Console.WriteLine("player stopped");
        return 0;
    }

    /// <summary>
    /// The words are the command split on spaces; w[0] exists because empty commands were filtered
    /// out. The guard on each case also checks word count and parsing, so a command such as "key
    /// Foo" falls through to default and returns false, which makes Main print the help line.
    /// "key", "click" and "button" run one frame after acting; "hold" and "release" only change
    /// input state until a later frame.
    /// </summary>
    static bool Execute(string[] w)
    {
        // Invariant culture makes "0.5" parse the same whatever the machine's locale is.
        bool F(int i, out float value) => float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        switch (w[0])
        {
            case "key" when w.Length == 2 && Enum.TryParse(w[1], out KeyCode k): Input.Press(k); UnityHost.Frame(); return true;
            case "hold" when w.Length == 2 && Enum.TryParse(w[1], out KeyCode k): Input.Hold(k); return true;
            case "release" when w.Length == 2 && Enum.TryParse(w[1], out KeyCode k): Input.Release(k); return true;
            case "click" when w.Length == 3 && F(1, out float x) && F(2, out float y): UnityHost.Click(new Vector2(x, y)); UnityHost.Frame(); return true;
            // The button name is every word after the first, so "button Play again" looks for
            // "Play again". A frame runs even when no button matched.
            case "button" when w.Length >= 2:
                if (!UnityHost.ClickButton(string.Join(" ", w.Skip(1)))) Console.WriteLine("no active button named " + string.Join(" ", w.Skip(1)));
                UnityHost.Frame();
                return true;
            case "wait" when w.Length == 2 && F(1, out float seconds): UnityHost.Run(seconds); return true;
            case "screen": Screen(); return true;
            case "objects": Objects(); return true;
            case "quit": UnityHost.QuitRequested = true; return true;
            default: return false;
        }
    }

    /// <summary>
    /// Fields are rounded to whole numbers, so x 10.4, y 20.6, width 300 and height 80 print as
    /// "[10,21 300x80]".
    /// </summary>
    static string R(Rect r) => string.Format(CultureInfo.InvariantCulture, "[{0:F0},{1:F0} {2:F0}x{3:F0}]", r.x, r.y, r.width, r.height);

    /// <summary>
    /// Walks from the object up through its parents. It returns true if the object itself or any
    /// ancestor has a Canvas.
    /// </summary>
    static bool OnCanvas(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return true;
        return false;
    }

    static void Screen()
    {
        foreach (var go in UnityHost.SceneObjects.Where(g => g.activeInHierarchy))
        {
            // Only objects under a canvas get a screen rect; their transform is cast to
            // RectTransform.
            string rect = OnCanvas(go) ? " " + R(UnityHost.ScreenRect((RectTransform)go.transform)) : "";
            if (go.GetComponent<Button>() != null) Console.WriteLine($"  button {go.name}{rect}");
            // A legacy Text is preferred over a TextMeshPro text. Line breaks print as " | " so
            // each entry stays on one output line.
            var text = go.GetComponent<Text>()?.text ?? go.GetComponent<TMPro.TMP_Text>()?.text;
            if (!string.IsNullOrEmpty(text)) Console.WriteLine($"  text \"{text.Replace("\n", " | ")}\"{rect}");
        }
        // 3D UI (layer UI3D) as the orthographic UI camera shows it
        var uiCamera = UnityHost.SceneObjects.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.orthographic && c.isActiveAndEnabled);
        int ui3d = LayerMask.NameToLayer("UI3D");
        // The listing is skipped when no active orthographic camera exists or the layer name is
        // undefined, in which case NameToLayer returns -1.
        if (uiCamera == null || ui3d < 0) return;
        foreach (var go in UnityHost.SceneObjects.Where(g => g.activeInHierarchy && g.layer == ui3d && g.GetComponent<Renderer>() != null))
        {
            var p = uiCamera.WorldToScreenPoint(go.transform.position);
            // The path shows up to two ancestors, for example "EnemyPanel/Indicator/Mesh" for an
            // object with a parent and a grandparent.
            string path = go.transform.parent != null ? go.transform.parent.name + "/" + go.name : go.name;
            if (go.transform.parent?.parent != null) path = go.transform.parent.parent.name + "/" + path;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  3d {0} at ({1:F0}, {2:F0}) {3}", path, p.x, p.y,
                go.GetComponent<Renderer>().sharedMaterial?.color));
        }
    }

    /// <summary>
    /// Holds the instance heights from the previous Objects call. The next call compares against it
    /// to count moved columns.
    /// </summary>
    static float[] lastColumns;

    static void Objects()
    {
        foreach (var go in UnityHost.SceneObjects.Where(g => g.activeInHierarchy && !OnCanvas(g)))
        {
            var renderer = go.GetComponent<Renderer>();
            string color = renderer != null && renderer.sharedMaterial != null ? " " + renderer.sharedMaterial.color : "";
            Console.WriteLine($"  {go.name} {go.transform.position}{color}");
        }
        if (Graphics.InstancesThisFrame.Count > 0)
        {
            var ys = Graphics.InstancesThisFrame.Select(i => i.matrix.position.y).ToArray();
            // Movement is counted only when the number of instances matches the last look,
            // comparing index by index with a tolerance of 1e-4. For example, [0, 1, 2] followed
            // by [0, 1.5, 2] gives 1; a different count gives 0.
            int moved = lastColumns?.Length == ys.Length ? ys.Where((y, i) => Math.Abs(y - lastColumns[i]) > 1e-4f).Count() : 0;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "  drawn columns: {0}, column y from {1:F2} to {2:F2}, {3} moved since the last look; first {4:F3} {5}; middle {6:F3} {7}",
                ys.Length, ys.Min(), ys.Max(), moved, ys[0], Graphics.InstancesThisFrame[0].color,
                ys[ys.Length / 2], Graphics.InstancesThisFrame[ys.Length / 2].color));
            lastColumns = ys;
        }
    }
}
