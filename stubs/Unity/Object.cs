// Stands in for Unity: Object, GameObject, Component, Behaviour, MonoBehaviour and Coroutine, with object
// lifetime, Instantiate, component lookups and the MonoBehaviour messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine;

public class Object
{
    static readonly List<Object> s_live = new List<Object>();
    static int s_lastId;
    int m_id;
    string m_name = "";
    internal bool destroyed;

    protected Object() => Register();

    internal void Register()
    {
        m_id = ++s_lastId;
        s_live.Add(this);
    }

    // Every instance not destroyed yet, in creation order.
    internal static List<Object> Live
    {
        get
        {
            s_live.RemoveAll(o => o.destroyed);
            return s_live;
        }
    }

    public virtual string name { get => m_name; set => m_name = value; }

    static bool IsNull(Object o) => o is null || o.destroyed;

    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || IsNull(a) && IsNull(b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => !IsNull(o);

    public override bool Equals(object other) => other is null ? IsNull(this) : other is Object o && this == o;

    public override int GetHashCode() => m_id;

    public override string ToString() => name + " (" + GetType().FullName + ")";

    public static void Destroy(Object obj)
    {
        if (obj)
        {
            Engine.pendingDestroy.Add(obj);
        }
    }

    public static void DestroyImmediate(Object obj)
    {
        if (obj)
        {
            obj.DestroyNow();
        }
    }

    // A plain object (texture, sprite) is only marked; GameObject and Component send their messages.
    internal virtual void DestroyNow() => destroyed = true;

    /// <summary>
    /// This does nothing here. Unity moves the target's root object into a scene that scene loads
    /// leave alone, so it survives them.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent, false);

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
        Copy(original, parent, worldPositionStays);

    // The core types' own fields are set up by CloneFor; fields of types derived from them are remapped.
    static readonly HashSet<Type> s_coreTypes = new HashSet<Type>
    {
        typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform)
    };

    /// <summary>
    /// Unity copies only serialized fields and rebuilds the rest through the constructor and field
    /// initializers. This stub starts from MemberwiseClone, so every field, private or not, is
    /// copied. Any reference-type field that RemapFields does not replace, such as a dictionary or
    /// a plain class instance, stays shared between the copy and its original.
    /// </summary>
    static T Copy<T>(T original, Transform parent, bool worldPositionStays) where T : Object
    {
        GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject copy = new GameObject(source, map);
        copy.name = source.name + "(Clone)";
        foreach (object value in map.Values)
        {
            if (value is Component component)
            {
                RemapFields(component, map);
            }
        }
        // Starting from the original's parent makes a kept world pose the original's.
        copy.transform.m_parent = source.transform.m_parent;
        copy.transform.Reparent(parent, worldPositionStays);
        if (copy.activeInHierarchy)
        {
            copy.Propagate(true);
        }
        return (T)map[original];
    }

    static void RemapFields(Component copy, Dictionary<object, object> map)
    {
        object Remap(object value) => value != null && map.TryGetValue(value, out object mapped) ? mapped : value;

        for (Type type = copy.GetType(); !s_coreTypes.Contains(type); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(copy);
                switch (value)
                {
                    case Delegate:
                        field.SetValue(copy, null);
                        break;
                    case UnityEventBase:
                        // Unity copies no listener added by code.
                        field.SetValue(copy, Activator.CreateInstance(value.GetType()));
                        break;
                    case Array array:
                        Array newArray = (Array)array.Clone();
                        for (int i = 0; i < newArray.Length; i++)
                        {
                            newArray.SetValue(Remap(newArray.GetValue(i)), i);
                        }
                        field.SetValue(copy, newArray);
                        break;
                    case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                        IList newList = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                        {
                            newList.Add(Remap(item));
                        }
                        field.SetValue(copy, newList);
                        break;
                    case Object:
                        field.SetValue(copy, Remap(value));
                        break;
                }
            }
        }
    }
}

public sealed class GameObject : Object
{
    // The object whose component is being constructed, so Component's constructor can take it.
    [ThreadStatic] internal static GameObject s_constructing;

    internal readonly List<Component> m_components = new List<Component>();
    bool m_active = true;
    public int layer;

    public Transform transform { get; }

    public GameObject(string name) : this(name, Type.EmptyTypes)
    {
    }

    // A RectTransform among the types takes the place of the Transform.
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = (Transform)Create(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
        m_components.Add(transform);
        foreach (Type type in components)
        {
            if (!typeof(Transform).IsAssignableFrom(type))
            {
                AddComponent(type);
            }
        }
    }

    // Instantiate's copy of source and its children; the messages are sent by the caller once all is copied.
    internal GameObject(GameObject source, Dictionary<object, object> map)
    {
        name = source.name;
        layer = source.layer;
        m_active = source.m_active;
        map[source] = this;
        foreach (Component component in source.m_components)
        {
            Component copy = component.CloneFor(this);
            m_components.Add(copy);
            map[component] = copy;
        }
        transform = (Transform)m_components[0];
        foreach (Transform child in source.transform.children)
        {
            Transform childCopy = new GameObject(child.gameObject, map).transform;
            childCopy.m_parent = transform;
            transform.children.Add(childCopy);
        }
    }

    Component Create(Type type)
    {
        GameObject previous = s_constructing;
        s_constructing = this;
        try
        {
            return (Component)Activator.CreateInstance(type, true);
        }
        finally
        {
            s_constructing = previous;
        }
    }

    public bool activeSelf => m_active;

    public bool activeInHierarchy => m_active && (transform.m_parent is null || transform.m_parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (m_active != value)
        {
            bool before = activeInHierarchy;
            m_active = value;
            ActiveChanged(before);
        }
    }

    internal void ActiveChanged(bool before)
    {
        bool now = activeInHierarchy;
        if (now != before)
        {
            Propagate(now);
        }
    }

    // This object's activeInHierarchy has just become `active`: Awake/OnEnable or OnDisable down the tree.
    internal void Propagate(bool active)
    {
        foreach (Component component in m_components.ToArray())
        {
            if (destroyed || activeInHierarchy != active)
            {
                return;
            }
            if (component is MonoBehaviour behaviour && !behaviour.destroyed)
            {
                if (active)
                {
                    behaviour.Activate();
                }
                else
                {
                    behaviour.Deactivate();
                }
            }
        }
        foreach (Transform child in transform.children.ToArray())
        {
            if (child.gameObject.m_active)
            {
                child.gameObject.Propagate(active);
            }
        }
    }

    internal override void DestroyNow()
    {
        SetActive(false);
        transform.m_parent?.children.Remove(transform);
        transform.m_parent = null;
        Kill();
    }

    void Kill()
    {
        foreach (Component component in m_components.ToArray())
        {
            component.Kill();
        }
        foreach (Transform child in transform.children.ToArray())
        {
            child.gameObject.Kill();
        }
        destroyed = true;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        Component component = Create(componentType);
        m_components.Add(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy)
        {
            behaviour.Activate();
        }
        return component;
    }

    public T GetComponent<T>()
    {
        foreach (Component component in m_components)
        {
            if (component is T found)
            {
                return found;
            }
        }
        return default;
    }

    public bool TryGetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component != null;
    }

    public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    // Depth first, this object first; without includeInactive only objects active in hierarchy are searched.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        List<T> found = new List<T>();
        if (includeInactive || activeInHierarchy)
        {
            Collect(found, includeInactive);
        }
        return found.ToArray();
    }

    void Collect<T>(List<T> found, bool includeInactive)
    {
        if (includeInactive || m_active)
        {
            found.AddRange(m_components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }
    }

    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (Transform t = transform; t is not null; t = t.m_parent)
        {
            if (includeInactive || t.gameObject.activeInHierarchy)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
        }
        return default;
    }
}

public class Component : Object
{
    protected Component() => gameObject = GameObject.s_constructing;

    public GameObject gameObject { get; private set; }

    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    internal Component CloneFor(GameObject owner)
    {
        Component copy = (Component)MemberwiseClone();
        copy.Register();
        copy.gameObject = owner;
        copy.ResetCopy();
        return copy;
    }

    // Clears a fresh copy's own state that must not be shared with its original.
    internal virtual void ResetCopy()
    {
    }

    internal virtual void Kill() => destroyed = true;

    internal override void DestroyNow()
    {
        Kill();
        gameObject.m_components.Remove(this);
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
}

public class Behaviour : Component
{
    bool m_enabled = true;

    public bool enabled
    {
        get => m_enabled;
        set
        {
            if (m_enabled == value)
            {
                return;
            }
            m_enabled = value;
            if (this is MonoBehaviour behaviour)
            {
                if (!value)
                {
                    behaviour.Deactivate();
                }
                else if (gameObject.activeInHierarchy)
                {
                    behaviour.Activate();
                }
            }
        }
    }

    public virtual bool isActiveAndEnabled => m_enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    enum Message { Awake, OnEnable, OnDisable, Start, Update, OnDestroy }

    static readonly string[] s_messageNames = Enum.GetNames<Message>();
    static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();

    bool m_awoken;
    bool m_started;
    // OnEnable has been sent and OnDisable not since.
    bool m_live;

    protected MonoBehaviour() => Engine.behaviours.Add(this);

    public override bool isActiveAndEnabled => m_live;

    internal override void ResetCopy()
    {
        m_awoken = m_started = m_live = false;
        Engine.behaviours.Add(this);
    }

    void Send(Message message)
    {
        Type type = GetType();
        if (!s_messages.TryGetValue(type, out MethodInfo[] methods))
        {
            // The most derived declaration wins, whatever its access.
            methods = new MethodInfo[s_messageNames.Length];
            for (int i = 0; i < methods.Length; i++)
            {
                for (Type t = type; methods[i] == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    methods[i] = t.GetMethod(s_messageNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
            }
            s_messages[type] = methods;
        }
        MethodInfo method = methods[(int)message];
        if (method != null)
        {
            // As in Unity, an exception in a message is logged and the caller carries on.
            try
            {
                // The return value is dropped, so an iterator Start declared as returning
                // IEnumerator never runs its body here. Unity starts such a Start as a coroutine.
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    // The object is active in hierarchy: Awake once, then OnEnable when enabled.
    internal void Activate()
    {
        if (!m_awoken)
        {
            m_awoken = true;
            Send(Message.Awake);
        }
        if (enabled && !m_live && !destroyed && gameObject.activeInHierarchy)
        {
            m_live = true;
            Send(Message.OnEnable);
        }
    }

    internal void Deactivate()
    {
        if (m_live)
        {
            m_live = false;
            // Disabling the behaviour through enabled also comes through here and stops its
            // coroutines. Unity stops them only when the game object is deactivated or the
            // behaviour is destroyed, not when enabled is set to false.
            StopAllCoroutines();
            Send(Message.OnDisable);
        }
    }

    internal override void Kill()
    {
        Deactivate();
        if (m_awoken && !destroyed)
        {
            Send(Message.OnDestroy);
        }
        StopAllCoroutines();
        base.Kill();
    }

    // Called by Engine.RunFrame.
    internal void Tick(bool start)
    {
        if (!m_live)
        {
            return;
        }
        if (start && !m_started)
        {
            m_started = true;
            Send(Message.Start);
        }
        else if (!start && m_started)
        {
            Send(Message.Update);
        }
    }

    // Runs the routine to its first yield now, then one step per frame.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        Coroutine coroutine = new Coroutine(this, routine);
        coroutine.Step();
        if (!coroutine.done)
        {
            Engine.coroutines.Add(coroutine);
        }
        return coroutine;
    }

    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null)
        {
            routine.done = true;
        }
    }

    void StopAllCoroutines()
    {
        foreach (Coroutine coroutine in Engine.coroutines)
        {
            if (ReferenceEquals(coroutine.owner, this))
            {
                coroutine.done = true;
            }
        }
    }
}

public sealed class Coroutine
{
    internal readonly MonoBehaviour owner;
    readonly IEnumerator m_routine;
    // The frame of its last step, so a routine started during a frame's Update is not stepped again in it.
    internal int frame;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        m_routine = routine;
    }

    // Any yielded value waits one frame.
    internal void Step()
    {
        frame = Time.frameCount;
        try
        {
            // Current is never read, so a yielded WaitForSeconds, WaitForEndOfFrame or nested
            // Coroutine is treated like null. Unity waits for the time, the end of the frame or
            // the nested routine instead.
            done |= !m_routine.MoveNext();
        }
        catch (Exception e)
        {
            done = true;
            Debug.LogError(e);
        }
    }
}
