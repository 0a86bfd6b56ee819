// Stand-in for the game as host: loads the plug-in as BepInEx would, runs frames as the engine would,
// and turns typed commands into the game's events.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BepInEx;
using Host;
using UnityEngine;

var gameFolder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
Chainloader.Load(gameFolder, typeof(Narrator.Plugin).Assembly);
var lobby = new Lobby();

// Commands are read on their own thread and run in the next frame, as the game's events would.
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
    {
        var command = line;
        Engine.Post(() => lobby.Run(command));
    }
    Engine.Post(() => lobby.Run("quit"));
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
for (var last = 0.0; !lobby.HasQuit;)
{
    Thread.Sleep(16);
    var now = clock.Elapsed.TotalSeconds;
    Engine.RunFrame((float)(now - last));
    last = now;
}
