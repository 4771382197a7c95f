// Stand-in for the way the native plugins (Google billing, 360, China Mobile, Unicom, MFace, Play168) answer
// Unity: UnitySendMessage, delivered on a later frame. Here a hidden object kept across level loads runs the
// queued answers in its Update, after the call that caused them has returned.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginCallbacks : MonoBehaviour
{
    private static PluginCallbacks _instance;
    private static readonly Queue<Action> _pending = new Queue<Action>();

    public static void send(Action callback)
    {
        if (_instance == null)
        {
            _pending.Clear();
            GameObject go = new GameObject("PluginCallbacks");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<PluginCallbacks>();
        }
        _pending.Enqueue(callback);
    }

    private void Update()
    {
        for (int count = _pending.Count; count > 0 && _pending.Count > 0; count--)
        {
            _pending.Dequeue()();
        }
    }
}
