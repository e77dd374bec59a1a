using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace UnityTimer
{
    /// <summary>
    /// Calls an action once after a delay in real seconds, so timeouts also run while the game is
    /// paused. Each timeout gets an id of 0 or more to cancel it with; -1 is free for "none".
    /// </summary>
    public class Timer : MonoBehaviour
    {
        private struct Timeout
        {
            public int id;
            public float time;
            public Action callback;
        }

        private static readonly List<Timeout> timeouts = new List<Timeout>();
        private static int nextId;

        public static void Init()
        {
            var go = new GameObject("UnityTimer");
            go.AddComponent<Timer>();
            DontDestroyOnLoad(go);
        }

        public static int SetTimeout(Action callback, float delay)
        {
            var timeout = new Timeout
            {
                id = nextId++,
                time = Time.realtimeSinceStartup + delay,
                callback = callback
            };
            timeouts.Add(timeout);
            return timeout.id;
        }

        public static void RemoveTimeout(int id)
        {
            for (int i = timeouts.Count - 1; i >= 0; i--)
            {
                if (timeouts[i].id == id)
                {
                    timeouts.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// One due timeout at a time, so a callback may set or remove others.
        /// </summary>
        [UsedImplicitly]
        private void Update()
        {
            float now = Time.realtimeSinceStartup;
            for (int i = 0; i < timeouts.Count; i++)
            {
                Timeout timeout = timeouts[i];
                if (timeout.time <= now)
                {
                    timeouts.RemoveAt(i);
                    timeout.callback();
                    i = -1;
                }
            }
        }
    }
}
