/*
 * On entering place mode, narrates the finished round's events and, with a 50% chance, requests a
 * new task.
 */
using HarmonyLib;
using UnityEngine;

namespace Narrator;

[HarmonyPatch(typeof(VersusControl), nameof(VersusControl.ToPlaceMode))]
public class VersusControlPlaceModePatch
{
    [HarmonyPostfix]
    public static void PostFix(VersusControl __instance)
    {
        var narrator = Narrator.Instance;
        if (narrator == null)
            return;

        narrator.DescribeRoundEvents();

        narrator.GenerateRandomTask(50);
    }
}
