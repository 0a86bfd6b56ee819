/*
 * Checks that loading the plug-in read the user's TaskPrompt, named the narrator object, created
 * the audio folder, and wrote the settings the user's config left out back into it with their
 * defaults and descriptions.
 */
using System.IO;
using Xunit;

namespace Narrator.Tests;

[Collection("Game")]
public class PluginTests(Game game)
{
    [Fact]
    public void LoadsAndReadsTheUsersConfigWritingTheMissingDefaults()
    {
        Assert.Equal(Game.TaskPrompt, Plugin.Instance.TaskPrompt);
        Assert.Equal("_Narrator", Narrator.Instance.gameObject.name);
        Assert.True(Directory.Exists(game.AudioFolder));

        var config = File.ReadAllText(game.ConfigPath);
        Assert.Contains($"TaskPrompt = {Game.TaskPrompt}\n", config);
        Assert.Contains("## Allows you to enable TTS for the narrator.\nUseTTS = false\n", config);
        Assert.Contains("KeepGeneratedFiles = false\n", config);
        Assert.Contains("DeathPrompt = \n", config);
        Assert.Contains("ElevenLabsVoiceID = pNInz6obpgDQGcFmaJgB\n", config);
    }
}
