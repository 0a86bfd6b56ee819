/*
 * After a winner is set, discards the recorded events so they are never narrated.
 */
using HarmonyLib;

namespace Narrator;

[HarmonyPatch(typeof(VersusControl), nameof(VersusControl.RpcSetWinner))]
public class VersusControlWinnerPatch
{
    [HarmonyPostfix]
    public static void PostFix(UnityEngine.GameObject winner)
    {
        Historian.ClearEvents();
    }
}
