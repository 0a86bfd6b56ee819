/*
 * Checks the voice path: text is sent to the text-to-speech service, saved as an mp3 in the audio
 * folder, and played. It also checks that key P and quitting remove those files. Voiced counts
 * requests carrying a given text, and Played counts audio lines for a file since the last Mark.
 * Voice is switched on only inside a try and off again in finally, so the other tests on the
 * shared fixture stay silent. File names drop spaces and other characters, so "Swap hats and/or
 * shoes" plays as "Swaphatsandorshoes.mp3".
 */
using System.IO;
using System.Linq;
using Services;
using UnityEngine;
using Xunit;

namespace Narrator.Tests;

[Collection("Game")]
public class VoiceTests(Game game)
{
    private string TestLine => Path.Combine(game.AudioFolder, "Testingtesting.mp3");

    private int Voiced(string text) => game.Received("/v1/text-to-speech/").Count(body => body.GetProperty("text").GetString() == text);

    /// <summary>
    /// Counts by splitting: two plays cut the output into three pieces, giving 2.
    /// </summary>
    private int Played(string file) => game.Output.Split($"[audio] {file} (").Length - 1;

    [Fact]
    public void ARoundSummaryIsVoicedSavedAndPlayedWithItsCaption()
    {
        Narrator.Instance._isVoiceOn = true;
        try
        {
            game.Mark();
            var record = game.NarrateRound();
            // SetupFileName gives the name the clip is saved and played under.
            var file = Narrator.SetupFileName(record);
            Assert.True(game.WaitFor(() => game.Output.Contains($"[audio] {file} (")));
            // The caption must be printed after the audio line for its file.
            Assert.Contains($"[screen] {record}\n", game.Output.Split($"[audio] {file} (")[1]);
            Assert.True(File.Exists(Path.Combine(game.AudioFolder, file)));
            // The voice ID in the path is the ElevenLabsVoiceID default written to the config.
            Assert.Contains(Server.Received, r => r.path == "/v1/text-to-speech/pNInz6obpgDQGcFmaJgB"
                                                  && r.body.GetProperty("text").GetString() == record);
        }
        finally
        {
            Narrator.Instance._isVoiceOn = false;
        }
    }

    [Fact]
    public void ATaskWithASlashIsVoicedAndPlayed()
    {
        Narrator.Instance._isVoiceOn = true;
        try
        {
            game.Mark();
            // GenerateRandomTask is posted to run inside a frame; the slash in the text must not
            // end up in the file path.
            Engine.Post(() => Narrator.Instance.GenerateRandomTask("Swap hats and/or shoes"));
            Assert.True(game.WaitFor(() => Played("Swaphatsandorshoes.mp3") == 1));
        }
        finally
        {
            Narrator.Instance._isVoiceOn = false;
        }
    }

    [Fact]
    public void TheTestLineIsVoicedOnceAndThenPlayedFromItsFile()
    {
        // With the file gone, the first key L has to request the audio.
        File.Delete(TestLine);
        var voiced = Voiced("Testing testing");
        game.Mark();
        game.Command("key L");
        Assert.True(game.WaitFor(() => Played("Testingtesting.mp3") == 1));
        Assert.True(File.Exists(TestLine));
        game.Command("key L");
        Assert.True(game.WaitFor(() => Played("Testingtesting.mp3") == 2));
        // The second play reads the saved file, so the service received only one new request.
        Assert.Equal(voiced + 1, Voiced("Testing testing"));
    }

    [Fact]
    public void KeyPRemovesTheFolderWithItsClips()
    {
        // A one-byte file makes the folder non-empty, so removal has to take its clips too.
        File.WriteAllBytes(TestLine, new byte[] { 0 });
        try
        {
            game.Command("key P");
            Engine.RunFrame(0.02f);
            Assert.False(Directory.Exists(game.AudioFolder));
        }
        finally
        {
            // The folder is recreated for the tests that follow.
            Directory.CreateDirectory(game.AudioFolder);
        }
    }

    [Fact]
    public void QuittingRemovesTheGeneratedFilesUnlessTheyAreKept()
    {
        File.WriteAllBytes(TestLine, new byte[] { 0 });
        try
        {
            // With files kept, quitting leaves the clip in place.
            game.SetNarratorField("_keepGeneratedFiles", true);
            game.Command("quit");
            Assert.True(File.Exists(TestLine));
            // KeepGeneratedFiles is false in the config.
            game.SetNarratorField("_keepGeneratedFiles", Plugin.Instance.KeepGeneratedFiles);
            game.Command("quit");
            Assert.False(Directory.Exists(game.AudioFolder));
        }
        finally
        {
            Directory.CreateDirectory(game.AudioFolder);
        }
    }

    [Fact]
    public void AWrongVoiceKeyIsRefusedAndNothingPlays()
    {
        File.Delete(TestLine);
        // The voice key is set wrong by reflection and restored in finally.
        game.SetNarratorField("_elevenLabsApiKey", "wrong");
        try
        {
            game.Mark();
            game.Command("key L");
            Assert.True(game.WaitFor(() => game.Output.Contains("Error downloading audio: HTTP/1.1 401 Unauthorized")));
            // A further second of frames would reveal a play that starts late.
            game.WaitFor(() => false, 1);
            Assert.Equal(0, Played("Testingtesting.mp3"));
        }
        finally
        {
            game.SetNarratorField("_elevenLabsApiKey", "elevenlabs-key");
        }
    }
}
