/*
 * Checks, against the shared Game fixture and its in-process services, how the narrator's chat
 * requests turn into on-screen captions and tasks. Each test either reads the chat requests the
 * services received through game.Chats() or reads what was printed since game.Mark(). Caption,
 * task, prompt and key behaviour are each driven through the Host's commands and frames.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Narrator.Tests;

[Collection("Game")]
public class ChatTests(Game game)
{
    /// <summary>
    /// The user message of every task request; chat requests and screen lines are matched against
    /// it.
    /// </summary>
    private const string Task = "What is our task?";

    [Fact]
    public void ARoundSummaryIsNarratedAsACaptionThatThenHides()
    {
        // NarrateRound repeats rounds with two deaths until one death is picked, then returns that
        // record's text.
        var record = game.NarrateRound();
        Assert.True(game.WaitFor(() => game.Output.Contains($"[screen] {record}\n")));
        Assert.Contains(game.Chats(), chat => chat.user == record);
        // Splitting at the caption and looking only after it proves "(no caption)" was printed
        // after this caption, not left over from an earlier round.
        Assert.True(game.WaitFor(() => game.Output.Split($"[screen] {record}\n")[1].Contains("[screen] (no caption)")));
    }

    [Fact]
    public void ACaptionShowsUnderAMainCameraAndStaysPastAnEarlierTimedHide()
    {
        // The camera is made before the transcriber, so the scene already holds a camera named
        // Main Camera when the transcriber starts.
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        var transcriber = new GameObject().AddComponent<Transcriber>();
        try
        {
            // Timers 1 and 5 with a 2-second frame: the first timer has passed, so the caption
            // staying visible as "Second" shows the later call replaced the earlier hide.
            transcriber.SetText("First", 1);
            transcriber.SetText("Second", 5);
            Engine.RunFrame(2);
            Assert.True(transcriber.Text.gameObject.activeInHierarchy);
            Assert.Equal("Second", transcriber.Text.text);
        }
        finally
        {
            // Both objects are destroyed even when an assertion fails, so they do not linger in
            // the scene other tests share.
            UnityEngine.Object.Destroy(transcriber.gameObject);
            UnityEngine.Object.Destroy(camera.gameObject);
        }
    }

    [Fact]
    public void TasksComeOnKeyIAndInAboutHalfOfTheRounds()
    {
        game.Mark();
        game.Command("key I");
        Assert.True(game.WaitFor(() => game.Output.Contains($"[screen] {Task}\n")));

        game.Mark();
        for (int round = 0; round < 40; round++)
            game.Command("round");
        // 40 rounds average 20 tasks; accepting 6 to 34 keeps the random choice from failing the
        // test except rarely.
        Assert.InRange(Regex.Matches(game.Output, "Task generating").Count, 6, 34);
    }

    [Fact]
    public void ACustomPromptFollowsTheFixedPrefixAndAnEmptyOneKeepsTheBuiltIn()
    {
        // Chats sent before this point, from other tests on the same server, are skipped.
        var before = game.Chats().Length;
        game.Command("key I");
        Assert.True(game.WaitFor(() => game.Chats().Skip(before).Any(chat => chat.user == Task)));
        // The task request's system message is the fixed narrator prefix followed by the
        // TaskPrompt from the config.
        Assert.Equal("In a game of Ultimate Chicken Horse, you are a narrator. Remember to keep your responses extremely short. "
                     + Game.TaskPrompt, game.Chats().Skip(before).First(chat => chat.user == Task).system);

        var record = game.NarrateRound();
        Assert.True(game.WaitFor(() => game.Chats().Skip(before).Any(chat => chat.user == record)));
        // The config sets no death prompt, so the round request keeps its built-in text, checked
        // here only by its start.
        Assert.StartsWith("In a game of Ultimate Chicken Horse, a round just ended.",
            game.Chats().Skip(before).First(chat => chat.user == record).system);
    }

    [Fact]
    public void AWrongKeyIsRefusedAndARoundWithoutRecordsAsksNothing()
    {
        // The private key is swapped by reflection and restored in finally to the key the services
        // accept.
        game.SetNarratorField("_openAIApiKey", "wrong");
        try
        {
            game.Mark();
            game.Command("key I");
            Assert.True(game.WaitFor(() => game.Output.Contains("[screen] Error: Unauthorized\n")));
        }
        finally
        {
            game.SetNarratorField("_openAIApiKey", "openai-key");
        }

        // With the records cleared, a round has nothing to narrate; any chat sent afterwards must
        // be a task request, since rounds may also ask for a task.
        Historian.ClearEvents();
        var before = game.Chats().Length;
        game.Command("round");
        // The condition never holds, so this just runs one-second frames for about a second to let
        // late requests arrive.
        game.WaitFor(() => false, 1);
        Assert.All(game.Chats().Skip(before), chat => Assert.Equal(Task, chat.user));
    }
}
