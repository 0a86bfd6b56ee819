// Stand-in for the OpenAI chat and ElevenLabs text-to-speech web services, on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Services;

public static class Server
{
    /// <summary>
    /// Every request served, by path, with its JSON body.
    /// </summary>
    public static readonly ConcurrentQueue<(string path, JsonElement body)> Received = new();

    /// <summary>
    /// Port 0 takes a free port; the app's Urls tell which.
    /// </summary>
    public static async Task<WebApplication> StartAsync(int port, string openAIKey, string elevenLabsKey)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        app.MapPost("/v1/chat/completions", async (HttpRequest request) =>
        {
            if (request.Headers.Authorization != $"Bearer {openAIKey}")
                return Refuse("chat");
            var body = await Receive(request);
            // Only role and content are read; other request fields, model included, are ignored,
            // though OpenAI requires model.
            var messages = body.GetProperty("messages").EnumerateArray().ToList();
            string Last(string role) => messages.LastOrDefault(m => m.GetProperty("role").GetString() == role)
                is { ValueKind: JsonValueKind.Object } message ? message.GetProperty("content").GetString() : "";
            var system = Last("system").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var user = Last("user");
            Console.WriteLine($"[chat] system: {string.Join(' ', system.Take(24))}{(system.Length > 24 ? "…" : "")} | user: {user}");
            // No language model can be had here, so the answer is the user's own message.
            return Results.Json(new { choices = new[] { new { message = new { role = "assistant", content = user } } } });
        });

        // voiceId is only printed; espeak-ng reads with its default voice, unlike ElevenLabs,
        // which speaks in the chosen voice.
        app.MapPost("/v1/text-to-speech/{voiceId}", async (HttpRequest request, string voiceId) =>
        {
            if (request.Headers["xi-api-key"] != elevenLabsKey)
                return Refuse("tts");
            var text = (await Receive(request)).GetProperty("text").GetString();
            Console.WriteLine($"[tts] voice {voiceId}: {text}");
            var wave = Path.GetTempFileName();
            try
            {
                await Run("espeak-ng", text, "--stdin", "-w", wave);
                await Run("lame", "", "--quiet", wave, wave + ".mp3");
                return Results.Bytes(await File.ReadAllBytesAsync(wave + ".mp3"), "audio/mpeg");
            }
            finally
            {
                File.Delete(wave);
                File.Delete(wave + ".mp3");
            }
        });

        await app.StartAsync();
        return app;
    }

    private static IResult Refuse(string service)
    {
        Console.WriteLine($"[{service}] refused: no valid key");
        // The 401 carries no body here, whereas both services answer it with a JSON error.
        return Results.Unauthorized();
    }

    private static async Task<JsonElement> Receive(HttpRequest request)
    {
        var body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
        Received.Enqueue((request.Path, body));
        return body;
    }

    private static async Task Run(string program, string input, params string[] arguments)
    {
        var start = new ProcessStartInfo(program) { RedirectStandardInput = true };
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);
        using var process = Process.Start(start);
        await process.StandardInput.WriteAsync(input);
        process.StandardInput.Close();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{program} failed with exit code {process.ExitCode}");
    }
}
