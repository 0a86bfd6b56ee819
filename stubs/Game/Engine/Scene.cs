// Stand-in for the Unity engine's application, scene, screen, math, logging and resource types.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace UnityEngine;

public static class Application
{
    public static string dataPath { get; internal set; }
    public static event Action quitting;

    /// <summary>
    /// The Host's quit: raises quitting, as the engine does when the game closes.
    /// </summary>
    public static void Quit() => quitting?.Invoke();
}

public class Camera : Behaviour
{
    // The stand-in has no tags: the main camera is an active one on an object named as the engine
    // names it. The Host's scene has none, so the game's UI camera is the one there.
    public static Camera main => Object.All.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.name == "Main Camera");
}

public enum RenderMode { ScreenSpaceOverlay }

public class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public int sortingOrder { get; set; }
}

public static class Screen
{
    public static int width => 1920;
    public static int height => 1080;
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) => (this.x, this.y) = (x, y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
}

public struct Color
{
    public float r, g, b, a;
    public static Color white => new() { r = 1, g = 1, b = 1, a = 1 };
}

public enum TextAnchor { UpperCenter }

public static class Random
{
    private static readonly System.Random _random = new();

    /// <summary>
    /// The maximum is excluded.
    /// </summary>
    public static int Range(int minInclusive, int maxExclusive)
    {
        lock (_random)
            return _random.Next(minInclusive, maxExclusive);
    }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine($"[Info   : Unity Log] {message}");
    public static void LogError(object message) => Console.WriteLine($"[Error  : Unity Log] {message}");
}

public static class Resources
{
    public static Object[] FindObjectsOfTypeAll(Type type) => Object.All.Where(type.IsInstanceOfType).ToArray();

    public static T GetBuiltinResource<T>(string path) where T : Object, new() =>
        new() { name = System.IO.Path.GetFileNameWithoutExtension(path) };
}

public class Font : Object { }

public class Texture2D : Object
{
    public Texture2D(int width, int height) => (this.width, this.height) = (width, height);
    public int width { get; internal set; }
    public int height { get; internal set; }
}

public class Sprite : Object
{
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new();
}

public static class ImageConversion
{
    private static readonly byte[] _pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

    /// <summary>
    /// Sizes the texture from a PNG's header; false for bytes that are no PNG.
    /// </summary>
    public static bool LoadImage(Texture2D texture, byte[] data)
    {
        if (data.Length < 24 || !data.Take(8).SequenceEqual(_pngSignature))
            return false;
        texture.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
        texture.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
        return true;
    }
}

public class AsyncOperation
{
    private readonly Task _task;
    internal AsyncOperation(Task task) => _task = task;
    public bool isDone => _task.IsCompleted;
}
