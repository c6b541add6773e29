// Stand-in for the Unity engine (a host these machines lack): its frame loop, coroutines and
// AsyncOperation. A host calls FrameLoop.Step() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Runs Awake, Start and Update of every registered behaviour and resumes coroutines, once for
    /// each call to Step.
    /// </summary>
    public static class FrameLoop
    {
        static readonly List<MonoBehaviour> added = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static void Add(MonoBehaviour behaviour) => added.Add(behaviour);

        /// <summary> One frame: Awake of new behaviours, Start before a first Update, Update, then coroutines. </summary>
        public static void Step()
        {
            MonoBehaviour[] awaking = added.ToArray();
            added.Clear();
            foreach (MonoBehaviour behaviour in awaking)
            {
                behaviours.Add(behaviour);
                // Awake waits for the next Step here, unlike Unity, which calls it inside
                // AddComponent.
                Call(behaviour, "Awake");
            }
            behaviours.RemoveAll(b => b == null);
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour == null || !behaviour.gameObject.activeSelf) continue;
                if (started.Add(behaviour)) Call(behaviour, "Start");
                if (behaviour != null) Call(behaviour, "Update");
            }
            coroutines.RemoveAll(c => c.owner == null);
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                // Coroutines of an inactive GameObject still resume here, unlike Unity, which
                // stops them when the object is deactivated; any yielded value but an unfinished
                // AsyncOperation waits just one frame.
                if (coroutine.owner != null && !(coroutine.wait is AsyncOperation op && !op.isDone)) Resume(coroutine);
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            // As in Unity, a coroutine runs at once up to its first yield.
            Resume(coroutine);
            return coroutine;
        }

        static void Resume(Coroutine coroutine)
        {
            while (true)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    coroutine.stack.Clear();
                }
                if (!moved)
                {
                    if (coroutine.stack.Count > 0) coroutine.stack.Pop();
                    if (coroutine.stack.Count == 0)
                    {
                        coroutines.Remove(coroutine);
                        return;
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                coroutine.wait = top.Current;
                return;
            }
        }

        static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
    }

    public class AsyncOperation
    {
        internal Task task = Task.CompletedTask;

        public bool isDone => task.IsCompleted;
    }
}
