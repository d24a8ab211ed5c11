// Plain stand-in for the Unity engine: only what the game's scripts call, and a frame loop for whoever hosts the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Only null gives false here, whereas in Unity a destroyed object also counts as false.
        /// </summary>
        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public bool activeSelf = true;

        /// <summary>
        /// Only queues Start for the next Frame, whereas Unity also calls Awake and OnEnable here,
        /// which this stub never does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            MonoBehaviour.Added(component as MonoBehaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        private const BindingFlags AnyMethod = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        private static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        private static readonly List<(MonoBehaviour behaviour, string method, DateTime due)> invokes = new List<(MonoBehaviour, string, DateTime)>();

        internal static void Added(MonoBehaviour behaviour)
        {
            if (behaviour != null)
            {
                toStart.Add(behaviour);
            }
        }

        // One frame: new behaviours' Start, coroutines whose WWW is done, due Invokes; false once nothing is pending.
        public static bool Frame()
        {
            Thread.Sleep(10);
            foreach (MonoBehaviour behaviour in toStart.ToArray())
            {
                toStart.Remove(behaviour);
                behaviour.GetType().GetMethod("Start", AnyMethod)?.Invoke(behaviour, null);
            }
            foreach (IEnumerator routine in coroutines.ToArray())
            {
                WWW request = routine.Current as WWW;
                if ((request == null || request.isDone) && !routine.MoveNext())
                {
                    coroutines.Remove(routine);
                }
            }
            foreach (var invoke in invokes.Where(invoke => invoke.due <= DateTime.Now).ToArray())
            {
                invokes.Remove(invoke);
                invoke.behaviour.GetType().GetMethod(invoke.method, AnyMethod).Invoke(invoke.behaviour, null);
            }
            return toStart.Count + coroutines.Count + invokes.Count > 0;
        }

        /// <summary>
        /// Returns nothing, where Unity returns a Coroutine, and any yielded value but a WWW, a
        /// WaitForSeconds included, waits just one frame here.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        /// <summary>
        /// The due time is wall-clock time, where Unity counts scaled game time.
        /// </summary>
        public void Invoke(string method, float seconds)
        {
            invokes.Add((this, method, DateTime.Now.AddSeconds(seconds)));
        }

        public void CancelInvoke(string method)
        {
            invokes.RemoveAll(invoke => invoke.behaviour == this && invoke.method == method);
        }

        public bool IsInvoking(string method)
        {
            return invokes.Any(invoke => invoke.behaviour == this && invoke.method == method);
        }

        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task request;

        public string error;
        public string text = string.Empty;

        public WWW(string url)
        {
            request = Fetch(url);
        }

        public bool isDone
        {
            get { return request.IsCompleted; }
        }

        private async Task Fetch(string url)
        {
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                text = await response.Content.ReadAsStringAsync();
            }
            catch (Exception failure)
            {
                error = failure.Message;
            }
        }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }

    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static readonly Dictionary<string, string> prefs = File.Exists(FileName)
            ? File.ReadAllLines(FileName).Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue)
        {
            return prefs.TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return prefs.TryGetValue(key, out string value) ? float.Parse(value) : 0f;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void SetFloat(string key, float value)
        {
            SetString(key, value.ToString());
        }

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
            // Every set rewrites the file at once, whereas Unity keeps changes in memory until
            // Save is called or the application quits.
            File.WriteAllLines(FileName, prefs.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public static class Random
    {
        public static int Range(int min, int max)
        {
            return System.Random.Shared.Next(min, max);
        }
    }
}
