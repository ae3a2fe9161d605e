// Stands in for Unity's player loop and its small static services: the host's frame
// (Engine.RunFrame), Time, Screen, Debug and Resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Engine
{
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<Object> pendingDestroy = new List<Object>();

    // One frame: Start for behaviours not started yet, Update, coroutine steps, then the frame's Destroy calls.
    public static void RunFrame(float deltaTime = 1f / 60f)
    {
        Time.frameCount++;
        Time.deltaTime = Time.unscaledDeltaTime = deltaTime;

        behaviours.RemoveAll(b => b.destroyed);
        MonoBehaviour[] snapshot = behaviours.ToArray();
        foreach (MonoBehaviour behaviour in snapshot)
        {
            behaviour.Tick(true);
        }
        foreach (MonoBehaviour behaviour in snapshot)
        {
            behaviour.Tick(false);
        }

        foreach (Coroutine coroutine in coroutines.ToArray())
        {
            if (!coroutine.done && coroutine.frame < Time.frameCount)
            {
                coroutine.Step();
            }
        }
        coroutines.RemoveAll(c => c.done);

        // Destroy calls made while destroying are carried out too.
        while (pendingDestroy.Count > 0)
        {
            Object[] batch = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (Object obj in batch)
            {
                Object.DestroyImmediate(obj);
            }
        }
    }
}

public static class Time
{
    public static float deltaTime;
    public static float unscaledDeltaTime;
    public static int frameCount;
}

public static class Screen
{
    public static int width = 1920;
    public static int height = 1080;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);

    public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
}
