/*
 * Runs after a character's death is set up and records it, with its cause and the killer's player
 * number, in the historian.
 */
using HarmonyLib;

namespace Narrator;

[HarmonyPatch(typeof(Character), nameof(Character.setupDeath))]
public class DeathTypeTracker
{
    [HarmonyPostfix]
    public static void PostFix(Character __instance, string cause, int causedByPlayerNumber)
    {
        Historian.AddDeath(__instance, cause, causedByPlayerNumber);
    }
}
