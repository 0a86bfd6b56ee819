// Stand-in for BepInEx: the plug-in attribute, the plug-ins' base class and the plug-in loader.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name) = (GUID, Name);
    public string GUID { get; }
    public string Name { get; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    // Set up from the attribute before Awake, as BepInEx does.
    protected BaseUnityPlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine(Chainloader.ConfigPath, info.GUID + ".cfg"));
    }

    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}

public static class Chainloader
{
    internal static string ConfigPath;

    /// <summary>
    /// Starts every plug-in of the assembly in the game folder, each on a new object.
    /// </summary>
    public static void Load(string gameFolder, Assembly assembly)
    {
        Application.dataPath = Path.Combine(gameFolder, "Game_Data");
        ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
        foreach (var type in assembly.GetTypes().Where(t =>
                     typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
            new GameObject(type.FullName).AddComponent(type);
    }
}
