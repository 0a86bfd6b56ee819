// Stand-in for the Unity engine's objects, game objects and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    /// <summary>
    /// Every live object, for Resources.FindObjectsOfTypeAll and the frame loop.
    /// </summary>
    internal static readonly List<Object> All = new();
    private bool _destroyed;

    public string name { get; set; } = "";

    public Object() => All.Add(this);

    /// <summary>
    /// Destroys at once and calls neither OnDisable nor OnDestroy, unlike Unity, which calls both
    /// and finishes destruction after the current frame's updates.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (!obj)
            return;
        obj._destroyed = true;
        All.Remove(obj);
        if (obj is GameObject gameObject)
        {
            gameObject.Parent = null;
            foreach (var child in gameObject.Children.ToList())
                Destroy(child);
            foreach (var component in gameObject.Components.ToList())
                Destroy(component);
        }
        else if (obj is Component component)
            component.gameObject.Components.Remove(component);
    }

    // The stand-in has one scene that is never unloaded.
    public static void DontDestroyOnLoad(Object target) { }

    // As in the engine, a destroyed object compares equal to null.
    public static implicit operator bool(Object obj) => obj is not null && !obj._destroyed;
    public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => other is Object obj && this == obj;
    public override int GetHashCode() => base.GetHashCode();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();
    internal readonly List<GameObject> Children = new();
    private GameObject _parent;
    private bool _active = true;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name)
    {
        this.name = name;
        transform = Attach(new Transform());
    }

    public Transform transform { get; private set; }
    public bool activeInHierarchy => this && _active && (_parent is null || _parent.activeInHierarchy);

    internal GameObject Parent
    {
        get => _parent;
        set
        {
            _parent?.Children.Remove(this);
            _parent = value;
            value?.Children.Add(this);
        }
    }

    /// <summary>
    /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's components when
    /// this changes their state.
    /// </summary>
    public void SetActive(bool value) => _active = value;

    public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>
    /// Creates the component and calls its Awake and then its OnEnable at once, as the engine does.
    /// </summary>
    public Component AddComponent(Type type)
    {
        var component = Attach((Component)Activator.CreateInstance(type));
        // UI components live on a RectTransform.
        if ((type.Namespace == "UnityEngine.UI" || component is Canvas) && transform is not RectTransform)
        {
            var old = transform;
            transform = Attach(new RectTransform { position = old.position, localPosition = old.localPosition });
            Destroy(old);
        }
        Engine.Call(component, "Awake");
        if (component)
            Engine.Call(component, "OnEnable");
        return component;
    }

    private T Attach<T>(T component) where T : Component
    {
        component.gameObject = this;
        Components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
}

public class Transform : Component
{
    /// <summary>
    /// Stored apart and never derived from each other or the parent, unlike Unity, where each
    /// follows from the other.
    /// </summary>
    public Vector3 position { get; set; }
    public Vector3 localPosition { get; set; }

    public Transform parent
    {
        get => gameObject.Parent?.transform;
        set => gameObject.Parent = value?.gameObject;
    }
}

public class RectTransform : Transform
{
    public Vector2 sizeDelta { get; set; }
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => this && enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

    public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

    public void CancelInvoke() => Engine.CancelInvoke(this);
}
