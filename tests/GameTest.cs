using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh save folder, the engine stand-in reset and the game's static
/// singletons cleared, as a new run of the game would have them.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string mSaveFolder;
    /// <summary>What the game logged (Debug.Log and the engine's exception lines).</summary>
    protected readonly List<string> mLog = new List<string>();

    protected GameTest()
    {
        mSaveFolder = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(mSaveFolder);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", mSaveFolder);
        Engine.Reset();
        Rewired.ReInput.Reset();
        resetSingletons();
        Engine.Log = mLog.Add;
        Scenes.register();
    }

    /// <summary>Clears every static `mInstance` of the game, as a restart of the process would.</summary>
    protected static void resetSingletons()
    {
        foreach (Type type in typeof(UpdateManager).Assembly.GetTypes())
        {
            FieldInfo field = type.GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null && !type.ContainsGenericParameters)
            {
                field.SetValue(null, null);
            }
        }
    }

    protected static void step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
        }
    }

    public virtual void Dispose()
    {
        // Lets the game close what it keeps open (LogManager's gglog.txt), as quitting does.
        Application.Quit();
        Engine.OpenURLHandler = null;
        Engine.Reset();
        resetSingletons();
    }
}
