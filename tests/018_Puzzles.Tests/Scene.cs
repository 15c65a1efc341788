using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// The engine stand-in is one process-wide world: tests run one at a time, each on a fresh one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What a scene file would hold: objects built inactive, their inspector fields set, then woken.
/// </summary>
public abstract class Scene : IDisposable
{
    protected Scene()
    {
        Host.Reset();
        Host.EchoLogs = false;
    }

    public void Dispose()
    {
        foreach (var t in Object.FindObjectsOfType<Transform>(true))
            if (t != null) Object.DestroyImmediate(t.gameObject);
        Host.Reset();
    }

    protected static GameObject Obj(string name, string tag = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (tag != null) go.tag = tag;
        return go;
    }

    protected static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
            Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    protected static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

    protected static object Get(object target, string field) => Field(target.GetType(), field).GetValue(target);

    static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(name);
    }

    protected static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Host.Step();
        Input.SetKey(key, false);
    }

    /// <summary>The main camera, looking along +z from z = -10.</summary>
    protected static void MainCamera()
    {
        var cam = Obj("Main Camera", "MainCamera");
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 0f, -10f);
        cam.SetActive(true);
    }

    /// <summary>One frame with the pointer over a world point and the left button held or not.</summary>
    protected static void Mouse(Vector2 at, bool held)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(at);
        Input.SetMouseButton(0, held);
        Host.Step();
    }

    protected static void Click(Vector2 at)
    {
        Mouse(at, true);
        Mouse(at, false);
    }
}
