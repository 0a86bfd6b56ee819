/*
 * Checks what the Historian records from the Host's death, finish and winner commands, and which
 * records a round narrates. Commands give a player number and an animal, and a death may also give
 * a killer's number. Records name animals in lower case. Tests that inspect the lists clear them
 * first, because the fixture is shared.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Narrator.Tests;

[Collection("Game")]
public class RoundRecordTests(Game game)
{
    // Players 8 and 9 never die.

    [Fact]
    public void DeathsAreRecordedWithTheKillersAnimal()
    {
        Historian.ClearEvents();
        game.Command("death 1 Chicken World", "death 2 Horse Spikes 1");
        // A World death gets a phrase in place of the cause, so only the prefix is checked.
        Assert.StartsWith("chicken died by ", Historian._deathList[0]);
        // Killer 1 is the chicken recorded just before, so the horse's record names it.
        Assert.Equal("horse died by Spikes, caused by chicken", Historian._deathList[1]);
    }

    [Fact]
    public void WorldIsReplacedByTheRoundsPhrase()
    {
        Historian.ClearEvents();
        game.Command("death 3 Sheep World", "death 4 Raccoon World");
        // The phrase given to the first World death is read back, and the second World death in
        // the same round must get the same one.
        var phrase = Historian._deathList[0].Substring("sheep died by ".Length);
        Assert.NotEqual("World", phrase);
        Assert.Equal("raccoon died by " + phrase, Historian._deathList[1]);
    }

    [Fact]
    public void AKillerWhoseAnimalIsNotKnownIsLeftOut()
    {
        Historian.ClearEvents();
        // Player 9 never dies, so no animal is known for it and the "caused by" part is dropped.
        game.Command("death 5 Sheep Saw 9");
        Assert.Equal(new[] { "sheep died by Saw" }, Historian._deathList);
    }

    [Fact]
    public void FinishesAreRecordedOnlyForPlayersWhoDied()
    {
        Historian.ClearEvents();
        // Player 8 never died, so its finish adds nothing, while player 2's two finishes give two
        // records in call order.
        game.Command("death 2 Horse Spikes", "finish 2 victory", "finish 2 point", "finish 8 point");
        Assert.Equal(new[] { "horse got to the finish line after dying.", "horse got to the finish line." },
            Historian._victoryList);
    }

    [Fact]
    public void RoundsNarrateDeathsAndFinishesAndStartEmpty()
    {
        var records = new[] { "chicken died by Spikes", "chicken got to the finish line." };
        var picked = new HashSet<string>();
        // Rounds repeat until both records have each been narrated once, for at most 40; after
        // every round both lists must be empty again.
        for (int round = 0; round < 40 && picked.Count < 2; round++)
        {
            game.Command("death 1 Chicken Spikes", "finish 1 point");
            game.Mark();
            game.Command("round");
            picked.UnionWith(records.Where(record => game.Output.Contains($"Narrating '{record}'")));
            Assert.Empty(Historian._deathList);
            Assert.Empty(Historian._victoryList);
        }
        // Ordering by whether a record contains "finish" puts the death first, since false sorts
        // before true, matching the order of records.
        Assert.Equal(records, picked.OrderBy(record => record.Contains("finish")));
    }

    [Fact]
    public void AWinnerDropsEveryRecord()
    {
        // After a winner, the round still prints its count line but narrates no record.
        game.Command("death 1 Chicken Spikes", "finish 1 point", "winner 1");
        game.Mark();
        game.Command("round");
        Assert.Contains(" events will be narrated", game.Output);
        Assert.DoesNotContain("Narrating '", game.Output);
    }
}
