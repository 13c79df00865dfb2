// Stands in for the Unity engine: the scene's GameObjects and components, coroutines and the frame loop
// that runs them. Engine.Run is this stand-in's own call, made by the example and the tests in Unity's place.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Stopwatch clock = new Stopwatch();
        static int frame;
        internal static bool quit;

        /// <summary>
        /// Runs the scene at about 60 frames a second until Application.Quit() or, when timeLimit is above 0,
        /// until that many seconds have passed; then the scene is unloaded. True when the run quit.
        /// </summary>
        public static bool Run(float timeLimit = 0)
        {
            clock.Restart();
            Time.time = 0;
            quit = false;
            PlayerPrefs.Load();
            try
            {
                while (!quit && (timeLimit <= 0 || Time.time < timeLimit))
                {
                    frame++;
                    Time.time = (float)clock.Elapsed.TotalSeconds;
                    foreach (GameObject gameObject in GameObject.Scene.ToArray())
                    {
                        foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
                        {
                            // Only activeSelf is checked, so a behaviour whose enabled is false
                            // still gets Start and Update here, which Unity does not call for a
                            // disabled behaviour.
                            if (gameObject.activeSelf)
                            {
                                // A behaviour's first frame calls only Start, and Update waits for
                                // the next frame, whereas Unity calls Update in the same frame
                                // right after Start.
                                MethodInfo method = behaviour.GetType().GetMethod(behaviour.started ? "Update" : "Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                behaviour.started = true;
                                method?.Invoke(behaviour, null);
                            }
                        }
                    }
                    // Coroutines here belong to no GameObject, so hiding its object does not stop
                    // one, unlike Unity, which stops a behaviour's coroutines when its GameObject
                    // is deactivated.
                    foreach (Coroutine coroutine in coroutines.ToArray())
                    {
                        if (coroutine.stopped)
                        {
                            coroutines.Remove(coroutine);
                        }
                        else if (frame > coroutine.frame && Time.time >= coroutine.resumeTime && !(coroutine.yielded is WWW www && !www.isDone))
                        {
                            Step(coroutine);
                        }
                    }
                    Thread.Sleep(16);
                }
                return quit;
            }
            finally
            {
                GameObject.Scene.Clear();
                coroutines.Clear();
            }
        }

        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            if (coroutine.routine.MoveNext())
            {
                coroutine.frame = frame;
                coroutine.yielded = coroutine.routine.Current;
                coroutine.resumeTime = coroutine.yielded is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            }
            else
            {
                coroutines.Remove(coroutine);
            }
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal object yielded;
        internal int frame;
        internal float resumeTime;
        internal bool stopped;
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public class GameObject
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            Scene.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                Debug.Log(name + (value ? " shown" : " hidden"));
            }
            activeSelf = value;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.stopped = true;
        }
    }
}
