// Stand-in for the Unity engine's audio: clips, and a source that prints what it plays.
using System;
using System.Globalization;

namespace UnityEngine;

public enum AudioType { MPEG }

public class AudioClip : Object
{
    /// <summary>
    /// In seconds.
    /// </summary>
    public float length { get; internal set; }
}

public class AudioSource : Behaviour
{
    public void PlayOneShot(AudioClip clip) =>
        Console.WriteLine($"[audio] {clip.name} ({clip.length.ToString("0.##", CultureInfo.InvariantCulture)} s)");
}

public class AudioListener : Behaviour { }
