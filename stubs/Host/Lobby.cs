// Stand-in for the game's lobby: the objects that the plug-in meets, and typed commands as the game's events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host;

public sealed class Lobby
{
    private readonly ScoreKeeper _scoreKeeper = new GameObject("ScoreKeeper").AddComponent<ScoreKeeper>();
    private readonly VersusControl _versusControl = new GameObject("VersusControl").AddComponent<VersusControl>();
    private readonly Dictionary<int, Character> _characters = new();

    public Lobby()
    {
        var lobby = new GameObject("LobbyManager").AddComponent<LobbyManager>();
        lobby.CurrentGameController = new GameObject("GameControl").AddComponent<GameControl>();
        lobby.CurrentGameController.UICamera = new GameObject("UICamera").AddComponent<Camera>();
    }

    public bool HasQuit { get; private set; }

    /// <summary>
    /// Runs one command; one that cannot be read prints the usage line.
    /// </summary>
    public void Run(string line)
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
                    _scoreKeeper.CountPoint(new PointBlock
                    {
                        playerNumber = int.Parse(words[1]),
                        type = Enum.Parse<PointBlock.pointBlockType>(words[2], true)
                    });
                    break;
                case "round":
                    _versusControl.ToPlaceMode();
                    break;
                case "winner":
                    _versusControl.RpcSetWinner(Player(words[1]).gameObject);
                    break;
                case "key":
                    Input.Press(Enum.Parse<KeyCode>(words[1], true));
                    break;
                case "quit":
                    Application.Quit();
                    HasQuit = true;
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

    private Character Player(string number)
    {
        var player = int.Parse(number);
        if (!_characters.TryGetValue(player, out var character))
        {
            character = _characters[player] = new GameObject("Player" + player).AddComponent<Character>();
            character.PlayerNumber = player;
        }
        return character;
    }
}
