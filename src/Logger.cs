using System;

namespace Narrator;

/// <summary>
/// Writes the plug-in's own log lines to the console.
/// </summary>
internal static class Logger
{
    /// <summary>
    /// The line is prefixed with the given prefix, else with the plug-in's name, and written in the
    /// given colour, else in the console's own.
    /// </summary>
    public static void Log(string message, string prefix = null, ConsoleColor? color = null)
    {
        if (color.HasValue)
            Console.ForegroundColor = color.Value;
        Console.WriteLine($"[{prefix ?? MyPluginInfo.PLUGIN_NAME}] {message}");
        if (color.HasValue)
            Console.ResetColor();
    }
}
