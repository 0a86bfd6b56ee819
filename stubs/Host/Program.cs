// Stand-in for the game as host: loads the plug-in as BepInEx would, runs frames as the engine would,
// and turns typed commands into the game's events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BepInEx;
using UnityEngine;

var gameFolder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
Chainloader.Load(gameFolder, typeof(Narrator.Plugin).Assembly);

var lobby = new GameObject("LobbyManager").AddComponent<LobbyManager>();
lobby.CurrentGameController = new GameObject("GameControl").AddComponent<GameControl>();
lobby.CurrentGameController.UICamera = new GameObject("UICamera").AddComponent<Camera>();
var scoreKeeper = new GameObject("ScoreKeeper").AddComponent<ScoreKeeper>();
var versusControl = new GameObject("VersusControl").AddComponent<VersusControl>();
var characters = new Dictionary<int, Character>();

Character Player(string number)
{
    var player = int.Parse(number);
    if (!characters.TryGetValue(player, out var character))
    {
        character = characters[player] = new GameObject("Player" + player).AddComponent<Character>();
        character.PlayerNumber = player;
    }
    return character;
}

var quit = false;
void Run(string line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words[0])
        {
            case "death":
                var dead = Player(words[1]);
                dead.CharacterSprite = Enum.Parse<Character.Animals>(words[2], true);
                dead.setupDeath(words[3], words.Length > 4 ? int.Parse(words[4]) : 0);
                break;
            case "finish":
                scoreKeeper.CountPoint(new PointBlock
                {
                    playerNumber = int.Parse(words[1]),
                    type = Enum.Parse<PointBlock.pointBlockType>(words[2], true)
                });
                break;
            case "round":
                versusControl.ToPlaceMode();
                break;
            case "winner":
                versusControl.RpcSetWinner(Player(words[1]).gameObject);
                break;
            case "key":
                Input.Press(Enum.Parse<KeyCode>(words[1], true));
                break;
            case "quit":
                Application.Quit();
                quit = true;
                break;
            default:
                throw new FormatException();
        }
    }
    catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or OverflowException)
    {
        Console.WriteLine("usage: death <player> <animal> <cause> [<killer player>] | finish <player> <point|victory>"
                          + " | round | winner <player> | key <I|L|P> | quit");
    }
}

// Commands are read on their own thread and run in the next frame, as the game's events would.
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
    {
        var command = line;
        Engine.Post(() => Run(command));
    }
    Engine.Post(() => Run("quit"));
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
for (var last = 0.0; !quit;)
{
    Thread.Sleep(16);
    var now = clock.Elapsed.TotalSeconds;
    Engine.RunFrame((float)(now - last));
    last = now;
}
