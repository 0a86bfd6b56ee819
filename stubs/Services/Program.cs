// Start of the stand-in web services: the OpenAI chat and ElevenLabs text-to-speech services, on 127.0.0.1.
using System;
using System.Linq;
using Microsoft.Extensions.Hosting;

string Arg(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length
    ? args[i + 1]
    : throw new ArgumentException("usage: --port <port> --openai-key <key> --elevenlabs-key <key>");

var app = await Services.Server.StartAsync(int.Parse(Arg("--port")), Arg("--openai-key"), Arg("--elevenlabs-key"));
Console.WriteLine($"Serving on {app.Urls.First()}");
await app.WaitForShutdownAsync();
