// Stand-in for the Unity engine's player loop: frames, time, input, coroutines, invokes and the screen.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.UI;

namespace UnityEngine;

/// <summary>
/// The frame loop. The Host runs frames in real time, tests with the time they need.
/// </summary>
public static class Engine
{
    private static readonly FrameContext _context = new();
    private static readonly List<(MonoBehaviour owner, Stack<IEnumerator> stack)> _coroutines = new();
    private static readonly List<(MonoBehaviour owner, string method, float due)> _invokes = new();
    private static string _screen = "";

    /// <summary>
    /// Runs the action in the next frame, on the frame thread. Safe from any thread.
    /// </summary>
    public static void Post(Action action) => _context.Post(_ => action(), null);

    public static void RunFrame(float deltaTime)
    {
        var previous = SynchronizationContext.Current;
        // An await begun in a frame resumes in a later frame, as in the engine.
        SynchronizationContext.SetSynchronizationContext(_context);
        try
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();
            _context.RunPending();
            foreach (var behaviour in Object.All.OfType<Behaviour>().ToList())
                if (behaviour.isActiveAndEnabled)
                    Call(behaviour, "Update");
            foreach (var invoke in _invokes.Where(i => i.due <= Time.time).ToList())
            {
                _invokes.Remove(invoke);
                if (invoke.owner)
                    Call(invoke.owner, invoke.method);
            }
            foreach (var coroutine in _coroutines.ToList())
                Step(coroutine);

            var screen = string.Join(" | ", Object.All.OfType<Text>()
                .Where(text => text.gameObject.activeInHierarchy).Select(text => text.text));
            if (screen != _screen)
                Console.WriteLine("[screen] " + ((_screen = screen) == "" ? "(no caption)" : screen));
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    /// <summary>
    /// Calls the parameterless method of that name, if the object has one. An exception is logged
    /// and the frame goes on.
    /// </summary>
    internal static void Call(object target, string method) => Safely(() => target.GetType()
        .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
        ?.Invoke(target, null));

    private static void Safely(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogError(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
        }
    }

    internal static void Invoke(MonoBehaviour owner, string method, float seconds) =>
        _invokes.Add((owner, method, Time.time + seconds));

    internal static void CancelInvoke(MonoBehaviour owner) => _invokes.RemoveAll(i => ReferenceEquals(i.owner, owner));

    /// <summary>
    /// As in the engine, the coroutine runs at once up to its first yield.
    /// </summary>
    internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        var coroutine = (owner, new Stack<IEnumerator>(new[] { routine }));
        _coroutines.Add(coroutine);
        Step(coroutine);
    }

    private static void Step((MonoBehaviour owner, Stack<IEnumerator> stack) coroutine)
    {
        while (coroutine.owner && coroutine.stack.Count > 0)
        {
            var top = coroutine.stack.Peek();
            if (top.Current is AsyncOperation { isDone: false })
                return;
            bool more;
            try
            {
                more = top.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                break;
            }
            if (!more)
                coroutine.stack.Pop();
            else if (top.Current is IEnumerator inner)
                coroutine.stack.Push(inner);
            else if (top.Current is not AsyncOperation)
                return;
        }
        _coroutines.Remove(coroutine);
    }

    private sealed class FrameContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> _posted = new();

        public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

        internal void RunPending()
        {
            // What these callbacks post runs in the next frame.
            for (int n = _posted.Count; n > 0 && _posted.TryDequeue(out var work); n--)
                Safely(() => work.callback(work.state));
        }
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    internal static float time;
}

public enum KeyCode { I, L, P }

public static class Input
{
    private static HashSet<KeyCode> _pressed = new(), _down = new();

    public static bool GetKeyDown(KeyCode key) => _down.Contains(key);

    /// <summary>
    /// The Host's key press: the key is down in the next frame only.
    /// </summary>
    public static void Press(KeyCode key) => _pressed.Add(key);

    internal static void NextFrame() => (_down, _pressed) = (_pressed, new HashSet<KeyCode>());
}
