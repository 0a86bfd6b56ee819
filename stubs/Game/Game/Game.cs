// Stand-in for the game's own classes that the plug-in patches and reads.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Animals { Chicken, Horse, Sheep, Raccoon }

    public Animals CharacterSprite;
    public int PlayerNumber;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void setupDeath(string cause, int causedByPlayerNumber) { }
}

public class PointBlock
{
    public enum pointBlockType { point, victory }

    public int playerNumber;
    public pointBlockType type;
}

public class ScoreKeeper : MonoBehaviour
{
    /// <summary>
    /// Counts a block that a player reached; the game awards it through AwardPoint.
    /// </summary>
    public void CountPoint(PointBlock pointBlock) => AwardPoint(pointBlock);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AwardPoint(PointBlock pointBlock) { }
}

public class VersusControl : MonoBehaviour
{
    /// <summary>
    /// A round has ended, and placing begins.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToPlaceMode() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RpcSetWinner(GameObject winner) { }
}

public class GameControl : MonoBehaviour
{
    public Camera UICamera;
}

public class LobbyManager : MonoBehaviour
{
    public static LobbyManager instance;
    public GameControl CurrentGameController;

    private void Awake() => instance = this;
}

public static class Util_String
{
    public static bool NullOrEmpty(string text) => string.IsNullOrEmpty(text);
}
