using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Il2CppScheduleOne.Core.Items.Framework;
using MelonLoader;
using MelonLoader.Utils;
using Tomlet;
using Tomlet.Models;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomStack.Tests;

/// <summary>
/// The host, once per process, as the example starts it: the user's cfg, the mod loaded by the
/// loader, the game's world and the "Menu" scene.
/// </summary>
internal static class Host
{
    public static readonly MelonMod Mod;
    public static readonly World World;
    public static readonly Dictionary<string, int> MenuLimits;

    static Host()
    {
        MelonEnvironment.UserDataDirectory = Directory.CreateTempSubdirectory("CustomStack").FullName;
        File.WriteAllText(Cfg, "[CustomStack]\ndefaultweed = 30\nmixedweed = 50000\n");
        Mod = MelonMod.Load(typeof(CustomStack).Assembly);
        World = new World();
        Mod.OnSceneWasInitialized(0, "Menu");
        MenuLimits = Object.FindObjectsOfType<BaseItemDefinition>().ToDictionary(item => item.ID, item => item.StackLimit);
    }

    public static string Cfg => Path.Combine(MelonEnvironment.UserDataDirectory, "CustomStack.cfg");

    /// <summary>The user edits the file while the game runs and the host reloads it; gives the log.</summary>
    public static string Edit(string toml) => Logged(() =>
    {
        File.WriteAllText(Cfg, toml);
        MelonPreferences.Load();
    });

    /// <summary>A category's table in the file that the preferences save.</summary>
    public static TomlTable Saved(string category)
    {
        MelonPreferences.Save();
        return TomlParser.ParseFile(Cfg).GetSubTable(category);
    }

    public static string Logged(Action action)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }
}
