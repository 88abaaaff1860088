/*
 * Shared helpers for the in-process tests. They reset the static game state and the saved-game
 * folder, load scenes, and step the engine until a condition holds. They also look up objects and
 * UI text, and capture what the game prints. The static constructor registers the scenes before
 * any helper runs.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the host's scenes in this process, frame by frame, with a fresh saved-game folder.</summary>
static class Host
{
    static Host()
    {
        Scenes.Register();
    }

    public static void Reset(int coins = 0)
    {
        // Each reset points TENNIS_DATA at a new temporary folder. persistentDataPath reads that
        // variable on every call, so saves stay separate from test to test.
        Environment.SetEnvironmentVariable("TENNIS_DATA", Path.Combine(Path.GetTempPath(), "tennis-tests-" + Guid.NewGuid()));
        // The scene data and the communicator are static and carry over between tests, so they are
        // cleared here.
        SceneData.resultStatus = -2;
        SceneData.AIMatch = false;
        SceneData.lastMatchDisconnected = false;
        SceneData.gracefulDisconnect = false;
        RealTimeCommunicator.Instance = null;
        Gartebex.genericItems = new GenericItems();
        Gartebex.genericItems.SetItem("coins", coins);
        Gartebex.SaveGame(null);
    }

    public static void Load(int level)
    {
        Application.LoadLevel(level);
        Engine.Step();
    }

    public static void RunUntil(Func<bool> done, int frames)
    {
        // The loop stops as soon as done holds; if done still fails after the budget, the assert
        // reports the frame count.
        for (int i = 0; i < frames && !done(); i++) Engine.Step();
        Assert.True(done(), "not done after " + frames + " frames");
    }

    public static T Find<T>() where T : class
    {
        return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
    }

    public static bool Shown(string window)
    {
        return GameObject.Find(window) != null;
    }

    public static string Text(string name)
    {
        return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;
    }

    public static int SavedCoins()
    {
        int coins = 0;
        Gartebex.LoadGame(() => coins = Gartebex.genericItems.GetItem("coins"));
        return coins;
    }

    /// <summary>What the action wrote to standard output and standard error.</summary>
    public static string Capture(Action action)
    {
        TextWriter output = Console.Out, error = Console.Error;
        StringWriter captured = new StringWriter();
        Console.SetOut(captured);
        // Both streams go to one writer, so lines keep the order in which they were written. The
        // finally block restores the streams even when an assertion inside throws.
        Console.SetError(captured);
        try { action(); }
        finally { Console.SetOut(output); Console.SetError(error); }
        return captured.ToString();
    }
}
