// Stand-in for Unity's player loop, driven by the host: each frame sets Time.time from a real clock, calls
// Start once and then Update on every live MonoBehaviour, and runs the continuations that the scripts'
// awaits posted, all on the host's thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly FrameContext context = new FrameContext();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        // Input.GetKeyDown(key) is true during the next frame
        public static void Press(KeyCode key) => pressed.Add(key);

        // Runs host code that calls into the scripts, so that their awaits come back to the loop
        public static void Invoke(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public static void Frame() => Invoke(() =>
        {
            Time.time = (float)clock.Elapsed.TotalSeconds;
            Input.down = new HashSet<KeyCode>(pressed);
            pressed.Clear();
            MonoBehaviour[] behaviours = GameObject.scene.SelectMany(go => go.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
            foreach (MonoBehaviour behaviour in behaviours.Where(started.Add))
            {
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            context.Pump();
        });

        // Runs frames, about 60 a second, for the given seconds or until done() is true, and tells which
        public static bool RunFor(float seconds, Func<bool> done = null)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (clock.Elapsed.TotalSeconds < end)
            {
                Frame();
                if (done != null && done())
                {
                    return true;
                }
                Thread.Sleep(16);
            }
            return false;
        }

        private static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(behaviour, null);
        }

        private class FrameContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                lock (queue)
                {
                    queue.Enqueue((callback, state));
                }
            }

            // Runs what was posted before this frame's pump began; later posts wait for the next frame
            public void Pump()
            {
                int count;
                lock (queue)
                {
                    count = queue.Count;
                }
                while (count-- > 0)
                {
                    (SendOrPostCallback callback, object state) item;
                    lock (queue)
                    {
                        item = queue.Dequeue();
                    }
                    item.callback(item.state);
                }
            }
        }
    }
}
