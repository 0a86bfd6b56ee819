using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Character.Animals;
using static PointBlock.pointBlockType;

namespace Narrator.Tests;

[Collection("Game")]
public class RoundRecordTests(Game game)
{
    // Players 8 and 9 never die.

    [Fact]
    public void DeathsAreRecordedWithTheKillersAnimal()
    {
        Historian.ClearEvents();
        game.Do(() =>
        {
            game.Death(1, Chicken, "World");
            game.Death(2, Horse, "Spikes", 1);
        });
        Assert.StartsWith("chicken died by ", Historian._deathList[0]);
        Assert.Equal("horse died by Spikes, caused by chicken", Historian._deathList[1]);
    }

    [Fact]
    public void WorldIsReplacedByTheRoundsPhrase()
    {
        Historian.ClearEvents();
        game.Do(() =>
        {
            game.Death(3, Sheep, "World");
            game.Death(4, Raccoon, "World");
        });
        var phrase = Historian._deathList[0].Substring("sheep died by ".Length);
        Assert.NotEqual("World", phrase);
        Assert.Equal("raccoon died by " + phrase, Historian._deathList[1]);
    }

    [Fact]
    public void AKillerWhoseAnimalIsNotKnownIsLeftOut()
    {
        Historian.ClearEvents();
        game.Do(() => game.Death(5, Sheep, "Saw", 9));
        Assert.Equal(new[] { "sheep died by Saw" }, Historian._deathList);
    }

    [Fact]
    public void FinishesAreRecordedOnlyForPlayersWhoDied()
    {
        Historian.ClearEvents();
        game.Do(() =>
        {
            game.Death(2, Horse, "Spikes");
            game.Finish(2, victory);
            game.Finish(2, point);
            game.Finish(8, point);
        });
        Assert.Equal(new[] { "horse got to the finish line after dying.", "horse got to the finish line." },
            Historian._victoryList);
    }

    [Fact]
    public void RoundsNarrateDeathsAndFinishesAndStartEmpty()
    {
        var records = new[] { "chicken died by Spikes", "chicken got to the finish line." };
        var picked = new HashSet<string>();
        for (int round = 0; round < 40 && picked.Count < 2; round++)
        {
            game.Do(() =>
            {
                game.Death(1, Chicken, "Spikes");
                game.Finish(1, point);
            });
            game.Mark();
            game.Do(() => game.Versus.ToPlaceMode());
            picked.UnionWith(records.Where(record => game.Output.Contains($"Narrating '{record}'")));
            Assert.Empty(Historian._deathList);
            Assert.Empty(Historian._victoryList);
        }
        Assert.Equal(records, picked.OrderBy(record => record.Contains("finish")));
    }

    [Fact]
    public void AWinnerDropsEveryRecord()
    {
        game.Do(() =>
        {
            game.Death(1, Chicken, "Spikes");
            game.Finish(1, point);
            game.Versus.RpcSetWinner(game.Player(1).gameObject);
        });
        game.Mark();
        game.Do(() => game.Versus.ToPlaceMode());
        Assert.Contains(" events will be narrated", game.Output);
        Assert.DoesNotContain("Narrating '", game.Output);
    }
}
