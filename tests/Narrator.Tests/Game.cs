using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using BepInEx;
using Host;
using Services;
using UnityEngine;
using Xunit;

namespace Narrator.Tests;

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<Game> { }

/// <summary>
/// The plug-in, loaded once per test process as the Host loads it, in a game folder whose config
/// holds a user's values and points at the in-process services.
/// </summary>
public sealed class Game
{
    public const string TaskPrompt = "Give them a task about hats.";
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "narrator-" + Guid.NewGuid().ToString("N"));
    private readonly Lobby _lobby;
    private readonly StringWriter _output = new();
    private readonly TextWriter _console;
    private int _mark;

    public Game()
    {
        var url = Server.StartAsync(0, "openai-key", "elevenlabs-key").Result.Urls.First();
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, $"[General]\nTaskPrompt = {TaskPrompt}\n\n[API]\nOpenAIAPIKey = openai-key\n"
            + $"OpenAIURL = {url}/v1/chat/completions\nElevenLabsAPIKey = elevenlabs-key\nElevenLabsURL = {url}\n");
        Console.SetOut(_console = TextWriter.Synchronized(_output));
        Chainloader.Load(Folder, typeof(Plugin).Assembly);
        _lobby = new Lobby();
        Engine.RunFrame(0.02f);
    }

    public string ConfigPath => Path.Combine(Folder, "BepInEx", "config", "Narrator.cfg");
    public string AudioFolder => Path.Combine(Folder, "Game_Data", "GeneratedAudio");

    /// <summary>
    /// What was printed since the last Mark.
    /// </summary>
    public string Output
    {
        get
        {
            lock (_console)
                return _output.GetStringBuilder().ToString(_mark, _output.GetStringBuilder().Length - _mark);
        }
    }

    public void Mark()
    {
        lock (_console)
            _mark = _output.GetStringBuilder().Length;
    }

    /// <summary>
    /// Runs the Host's commands as the game's events, in one frame.
    /// </summary>
    public void Command(params string[] lines)
    {
        foreach (var line in lines)
            Engine.Post(() => _lobby.Run(line));
        Engine.RunFrame(0.02f);
    }

    /// <summary>
    /// Runs frames of a second each until done, for at most the given real time.
    /// </summary>
    public bool WaitFor(Func<bool> done, double seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
                return false;
            Engine.RunFrame(1);
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>
    /// The JSON bodies that the services received at a path that starts so.
    /// </summary>
    public JsonElement[] Received(string path) =>
        Server.Received.Where(r => r.path.StartsWith(path)).Select(r => r.body).ToArray();

    /// <summary>
    /// The chat requests received: their system and user messages.
    /// </summary>
    public (string system, string user)[] Chats() => Received("/v1/chat/completions")
        .Select(b => b.GetProperty("messages"))
        .Select(m => (m[0].GetProperty("content").GetString(), m[1].GetProperty("content").GetString())).ToArray();

    /// <summary>
    /// Plays rounds with two deaths until a death is picked, and returns that record.
    /// </summary>
    public string NarrateRound()
    {
        for (int round = 0; round < 40; round++)
        {
            Mark();
            Command("death 1 Chicken Spikes", "death 2 Horse Saw 1", "round");
            var picked = Regex.Match(Output, "Narrating '(.*died.*)'");
            if (picked.Success)
                return picked.Groups[1].Value;
        }
        throw new InvalidOperationException("No death was picked in 40 rounds");
    }

    public void SetNarratorField(string name, object value) => typeof(Narrator)
        .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Narrator.Instance, value);
}
