/*
 * Keeps static records of round events as ready-made sentences and turns them into narration text.
 * Deaths arrive through AddDeath and finish-line points through PointBlockGained;
 * GetAndResetEvents picks from those lists at random and then empties them, while ClearEvents only
 * empties them. The player-to-animal map is filled only by deaths and is never cleared here, so it
 * carries over between rounds and lets later events name a player's animal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Narrator;

public class Historian
{
    // To keep track of which animal each player controls
    public static Dictionary<int, Character.Animals> _playerNumberAnimal = new();

    // Event history
    public static List<string> _events = new();
    public static List<string> _deathList = new();
    public static List<string> _victoryList = new();

    // Ways to kill someone
    private static List<string> _worldAlternatives = new()
    {
        "stupidity", "magic", "the call of the void", "a holy hand grenade", "superheated air", "entropy",
        "that one trap", "ghosts", "the intro to Skyrim", "the world itself", "ascending to heaven",
        "over-exposure to sunlight"
    };

    /// <summary>
    /// Chosen once at load and rerolled after each narration, so every world death recorded between
    /// two narrations shares one phrase.
    /// </summary>
    private static int _chosenWorldAlternative = UnityEngine.Random.Range(0, _worldAlternatives.Count);

    private enum EventType
    {
        Death,
        PostMortem,
        Victory
    }

    public static void ClearEvents()
    {
        // Don't know which to clear but it's better to remove all than have stale ones
        _events.Clear();
        _deathList.Clear();
        _victoryList.Clear();
    }

    /// <summary>
    /// Builds the text before clearing, so each recorded sentence is narrated at most once; passing
    /// false keeps the current world phrase for the next round.
    /// </summary>
    public static string GetAndResetEvents(bool randomiseWorldString = true)
    {
        var narration = GetRandomEvents();
        _events.Clear();
        _deathList.Clear();
        _victoryList.Clear();
        if (randomiseWorldString)
            _chosenWorldAlternative = UnityEngine.Random.Range(0, _worldAlternatives.Count);
        return narration;
    }

    private static string GetRandomEvents()
    {
        // Unity's integer Range excludes its upper bound, so this is always 1.
        int eventsToNarrate = UnityEngine.Random.Range(1, 2);
        string narration = "";
        Logger.Log($"{eventsToNarrate} events will be narrated");

        for (int i = 0; i < eventsToNarrate; i++)
        {
            // The three members are drawn equally; a PostMortem draw has no case and adds nothing
            // to the narration.
            EventType eventType = (EventType)UnityEngine.Random.Range(0, Enum.GetValues(typeof(EventType)).Length);
            switch (eventType)
            {
                case EventType.Death:
                    narration += GetRandomStringFromList(_deathList, true);
                    break;
                case EventType.Victory:
                    narration += GetRandomStringFromList(_victoryList, true);
                    break;
                default:
                    Logger.Log("Event list does not exist");
                    break;
            }
        }

        return narration;
    }

    /// <summary>
    /// An empty list gives "" so callers can append without checking; with remove set, the picked
    /// entry cannot be picked again.
    /// </summary>
    private static string GetRandomStringFromList(List<string> list, bool remove = false)
    {
        if (list.Count <= 0)
        {
            Logger.Log("List is empty, no narration will take place.");
            return "";
        }

        var randomIndex = UnityEngine.Random.Range(0, list.Count);
        var randomString = list[randomIndex];

        if (remove)
            list.RemoveAt(randomIndex);

        Logger.Log($"Narrating '{randomString}'");
        return randomString;
    }

    public static void AddDeath(Character deadCharacter, string cause, int causedByPlayerNumber)
    {
        // A "World" cause becomes the current world phrase, giving a lowercased animal name
        // followed by " died by entropy"; any other cause text is used as is.
        string deathType = cause == "World" ? _worldAlternatives[_chosenWorldAlternative] : cause;

        string deathString = $"{deadCharacter.CharacterSprite.ToString().ToLower()} died by {deathType}";
        // Player number 0 counts as no killer, and a killer whose animal is not yet mapped also
        // leaves the suffix off.
        if (causedByPlayerNumber != 0 &&
            _playerNumberAnimal.TryGetValue(causedByPlayerNumber, out Character.Animals playerType))
        {
            deathString += $", caused by {playerType.ToString().ToLower()}";
        }

        _deathList.Add(deathString);

        // Remove-then-add replaces an older mapping, since Dictionary.Add throws on a duplicate
        // key.
        if (_playerNumberAnimal.ContainsKey(deadCharacter.PlayerNumber))
        {
            _playerNumberAnimal.Remove(deadCharacter.PlayerNumber);
        }

        _playerNumberAnimal.Add(deadCharacter.PlayerNumber, deadCharacter.CharacterSprite);
        Logger.Log($"{deadCharacter.CharacterSprite} was added to the list");
    }

    public static void PointBlockGained(PointBlock block)
    {
        string eventDescription = "";
        // Points for a player with no recorded death have no known animal and are ignored.
        if (_playerNumberAnimal.TryGetValue(block.playerNumber, out Character.Animals animal))
        {
            switch (block.type)
            {
                case PointBlock.pointBlockType.victory:
                    eventDescription += $"{animal.ToString().ToLower()} got to the finish line after dying.";
                    _victoryList.Add(eventDescription);
                    break;
                case PointBlock.pointBlockType.point:
                    eventDescription += $"{animal.ToString().ToLower()} got to the finish line.";
                    _victoryList.Add(eventDescription);
                    break;
            }
            _events.Add(eventDescription);
        }
    }
}
