// The start: plays the host's part that Unity plays for the game. It builds the scene "GameStart", runs frames
// of 1/60 s, and takes typed commands for the finger, the keyboard, focus and the screen (the renderer's stand-in).
using System;
using System.Globalization;
using System.Linq;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Reads one command per line from standard input and runs it through Run. Frames are stepped here
/// only by Start and by the wait command, each step FrameTime long.
/// </summary>
public static class Program
{
    public const float FrameTime = 1f / 60f;

    /// <summary>
    /// The object under a finger that has not been lifted. Non-null means a touch is down, so
    /// release without an earlier press does nothing, and a second press moves the finger to the
    /// new target without lifting it first.
    /// </summary>
    static GObject _pressed;

    public static void Main(string[] args)
    {
        Start();
        string line;
        // Stops at the end of input or at a line that is "quit" once trimmed, so " quit " also
        // ends the loop. Engine.Quit runs in both cases.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Run(line);
        }
        Engine.Quit();
    }

    /// <summary>
    /// Registers the scene as Unity's scene file holds it, loads it, and runs the frame that builds it.
    /// </summary>
    public static void Start()
    {
        SceneManager.Register("GameStart", BuildScene);
        SceneManager.LoadScene("GameStart");
        Engine.Step(FrameTime);
    }

    static void BuildScene()
    {
        new GameObject("Stage Camera");
        var gameObject = new GameObject("GameStart");
        var music = gameObject.AddComponent<AudioSource>();
        music.loop = true;
        // 44100 samples, one channel, 44100 Hz: a one-second mono clip, which the source loops.
        music.clip = AudioClip.Create("music", 44100, 1, 44100, false);
        gameObject.AddComponent<GameStart>();
    }

    public static void Run(string line)
    {
        // At most three parts, so the text of "type NAME TEXT" keeps its inner spaces: "type box
        // hello world" gives "type", "box" and "hello world".
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        string arg = words.Length > 1 ? words[1] : null;
        try
        {
            switch (words[0])
            {
                case "wait":
                    // The invariant culture makes "0.5" parse the same on every locale. A missing
                    // argument throws and lands in the catch below.
                    Wait(float.Parse(arg, CultureInfo.InvariantCulture));
                    break;
                case "click":
                case "press":
                    // Find prints its own message when nothing matches, so the command just ends
                    // here.
                    var target = Find(arg);
                    if (target == null)
                    {
                        break;
                    }
                    _pressed = target;
                    // The finger lands on the target's centre in GRoot space: a 100x40 object at
                    // 20,30 directly under the root is touched at 70,50.
                    Stage.inst.TouchDown(target, target.TransformPoint(target.size / 2f, GRoot.inst));
                    // click lifts at once at the same point, so TouchUp finds it inside the target
                    // and bubbles onClick. press keeps the finger down across later wait commands,
                    // which lets timers such as a long press fire.
                    if (words[0] == "click")
                    {
                        Release();
                    }
                    break;
                case "release":
                    Release();
                    break;
                case "type":
                    var input = Find(arg);
                    if (input != null)
                    {
                        // A missing text sets an empty string. The text is assigned directly, so
                        // no event is dispatched.
                        input.text = words.Length > 2 ? words[2] : "";
                    }
                    break;
                case "focus":
                    Engine.Focus(arg == "on");
                    break;
                case "show":
                    // With no name, the whole tree from GRoot is printed.
                    var root = arg == null ? GRoot.inst : Find(arg);
                    if (root != null)
                    {
                        Show(root, 0);
                    }
                    break;
                default:
                    Console.WriteLine("commands: wait SECONDS, click NAME, press NAME, release, type NAME TEXT, focus on|off, show [NAME], quit");
                    break;
            }
        }
        catch (Exception e)
        {
            // Parse errors and exceptions from a command are printed and the loop goes on.
            // Exceptions inside event callbacks are already caught and printed by Stage.Run.
            Console.WriteLine("[exception] " + e);
        }
        // Unity handles input inside a frame, and at that frame's end destroys what the input disposed.
        Engine.EndFrame();
    }

    public static void Wait(float seconds)
    {
        // The frame count is the seconds divided by FrameTime, rounded: wait 0.5 runs 30 frames,
        // while wait 0.005 and any negative time run none.
        for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--)
        {
            Engine.Step(FrameTime);
        }
    }

    static void Release()
    {
        if (_pressed != null)
        {
            _pressed = null;
            Stage.inst.TouchUp();
        }
    }

    /// <summary>
    /// The topmost visible object of that name; "a/b" is a b inside the topmost visible a.
    /// </summary>
    public static GObject Find(string path)
    {
        GObject found = GRoot.inst;
        // Each segment is looked for inside the previous match; a null path is treated as empty.
        foreach (var name in (path ?? "").Split('/'))
        {
            // A match that is not a component has no children, so any further segment fails there.
            found = found is GComponent com ? Topmost(com, name) : null;
            if (found == null)
            {
                Console.WriteLine("no " + path + " on the screen");
                return null;
            }
        }
        return found;
    }

    /// <summary>
    /// Hidden children are skipped together with everything inside them. Of the matches, the last
    /// in child order wins, and a match inside a child beats the child itself, so a nested "a"
    /// inside a visible "a" is the one returned.
    /// </summary>
    static GObject Topmost(GComponent com, string name)
    {
        GObject found = null;
        foreach (var child in com.GetChildren().Where(c => c.visible))
        {
            if (child.name == name)
            {
                found = child;
            }
            if (child is GComponent inner)
            {
                found = Topmost(inner, name) ?? found;
            }
        }
        return found;
    }

    static void Show(GObject obj, int depth)
    {
        // The leading character is dropped and two names are shortened: GTextInput gives "input",
        // GTextField gives "text" and GButton gives "button".
        string kind = obj.GetType().Name.Substring(1).Replace("TextField", "Text").Replace("TextInput", "Input").ToLowerInvariant();
        string line = new string(' ', depth * 2) + obj.name + " " + kind + " " + Number(obj.x) + "," + Number(obj.y)
            + (obj.visible ? " visible" : " hidden") + " alpha=" + Number(obj.alpha);
        if (obj.text != null)
        {
            line += " \"" + obj.text + "\"";
        }
        if (obj.icon != null)
        {
            line += " icon=" + obj.icon;
        }
        if (obj is GGraph graph)
        {
            // Each colour channel, 0 to 1, becomes two hex digits: (1, 0.5, 0) prints ff8000.
            line += " color=#" + Hex(graph.color.r) + Hex(graph.color.g) + Hex(graph.color.b);
        }
        var com = obj as GComponent;
        if (com != null)
        {
            foreach (var controller in com.Controllers)
            {
                // Each controller adds its name and its selected page, for example " state=2".
                line += " " + controller.name + "=" + controller.selectedIndex;
            }
        }
        Console.WriteLine(line);
        // Children are printed after this line, two more spaces in per level, and hidden ones are
        // included.
        if (com != null)
        {
            foreach (var child in com.GetChildren())
            {
                Show(child, depth + 1);
            }
        }
    }

    static string Number(float value)
    {
        // At most two decimals, with a dot on every locale: 3 prints "3" and 0.3333 prints "0.33".
        return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
    }

    static string Hex(float component)
    {
        // Rounded rather than truncated: 0.5 gives 127.5, which becomes 128 and is printed as
        // "80".
        return ((int)Math.Round(component * 255)).ToString("x2");
    }
}
