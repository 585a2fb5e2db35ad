using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FairyGUI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One engine for all tests: each test starts afresh with its own prefs file and captures what the stand-ins print.
public abstract class GameTest : IDisposable
{
    readonly TextWriter _console = Console.Out;
    readonly StringWriter _out = new StringWriter();

    protected GameTest()
    {
        Engine.Quit();
        Environment.SetEnvironmentVariable("UNITY_PREFS", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json"));
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        Environment.SetEnvironmentVariable("UNITY_BUNDLE_ID", null);
        Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
        UnityEngine.Random.InitState(7);
        Console.SetOut(_out);
    }

    // A script exception (printed by the engine, as Unity logs it) fails the test.
    public void Dispose()
    {
        Engine.Quit();
        Console.SetOut(_console);
        File.Delete(Environment.GetEnvironmentVariable("UNITY_PREFS"));
        Assert.DoesNotContain("[exception]", Output);
    }

    protected string Output => _out.ToString();

    protected void ClearOutput() => _out.GetStringBuilder().Clear();

    // Starts the game as the host does, past the logo (help skipped unless firstLaunch).
    protected void Start(bool firstLaunch = false)
    {
        Engine.Quit();
        if (!firstLaunch)
        {
            PlayerPrefs.SetInt("firstenter", 1);
        }
        Program.Start();
        Program.Wait(2.2f);
    }

    protected static void Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            Program.Run(command);
        }
    }

    protected static GObject Find(string path) => Program.Find(path);

    protected static GObject Root(string name) => GRoot.inst.GetChild(name);

    protected static Manager M => Manager.manager;

    // A game with the first piece's fall paused at the top.
    protected void PausedGame(string mode = null)
    {
        if (mode == null)
        {
            Start();
            Run("click btnStart");
        }
        else
        {
            PlayerPrefs.SetString("recordbt_Nomal", "Ann:5000");
            Start();
            Run("click btnSpecial", "click " + mode);
        }
        Run("wait 1.6");
        M.Pause = true;
    }

    // Manager's private state, where no public member shows it.
    protected static T Private<T>(string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        var field = typeof(Manager).GetField(name, flags);
        return (T)(field != null ? field.GetValue(M) : typeof(Manager).GetProperty(name, flags).GetValue(M));
    }

    protected static int Cell(int x, int y) => Private<int[,]>("_fields")[x, y];

    protected static T Piece<T>(int turns = 0) where T : Block, new()
    {
        var block = new T();
        block.Reset();
        for (int i = 0; i < turns; i++)
        {
            Array.Copy(block.GetBoolMatrixForRotate(), block.BlockMatrix, block.Size * block.Size);
        }
        return block;
    }

    // Lands a piece at (x, y) and lets the row check run.
    protected static void Land(Block block, int x, int y, float wait = 0.05f)
    {
        M.SetBlock(block, x, y);
        Program.Wait(wait);
    }

    // Clears row 19 with a landing of mixed pieces: 10 points.
    protected static void ClearRow()
    {
        Land(Piece<BlockI>(), 0, 18);
        Land(Piece<BlockI>(), 4, 18);
        Land(Piece<BlockO>(), 8, 18, 0.5f);
    }

    // Five squares fill rows y and y + 1 with one piece type: 10 + 40 + 20 + 40 points.
    protected static void ClearTwoRows(int y)
    {
        for (int x = 0; x < 10; x += 2)
        {
            Land(Piece<BlockO>(), x, y);
        }
        Program.Wait(0.5f);
    }

    // The events a DragGestur on host raises, "h" or "v" each.
    protected static List<string> DragEvents(GObject host)
    {
        var drag = new DragGestur(host);
        var events = new List<string>();
        drag.OnHorizontalDragStart.Add(() => events.Add("h"));
        drag.OnVerticalDragStart.Add(() => events.Add("v"));
        return events;
    }

    protected static string Row(int y)
    {
        string row = "";
        for (int x = 0; x < 10; x++)
        {
            row += Cell(x, y);
        }
        return row;
    }
}
