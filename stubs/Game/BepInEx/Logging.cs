// Stand-in for BepInEx's log source, printing to the console.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    private readonly string _sourceName;

    public ManualLogSource(string sourceName) => _sourceName = sourceName;

    public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");
    public void LogMessage(object data) => Console.WriteLine($"[Message:{_sourceName}] {data}");
}
