/*
 * Runs after the score keeper awards a point and passes the point block to the historian.
 */
using HarmonyLib;

namespace Narrator;

[HarmonyPatch(typeof(ScoreKeeper), "AwardPoint")]
public class PostMortemHistorian
{
    [HarmonyPostfix]
    public static void PostFix(PointBlock pointBlock)
    {
        Historian.PointBlockGained(pointBlock);
    }
}
