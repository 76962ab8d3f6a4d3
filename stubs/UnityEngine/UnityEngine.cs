// Stands in for the Unity engine, which is not on these machines: only the members that ObvaNex
// and its example call, each doing its real work outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();

        /// <summary>
        /// No time scale here, so game time is real time since startup.
        /// </summary>
        public static float time { get { return realtimeSinceStartup; } }
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        LinuxPlayer
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return RuntimePlatform.WindowsPlayer;
                return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }
    }

    /// <summary>
    /// Keeps the prefs in PlayerPrefs.json in the working directory, written on Save.
    /// </summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, string> s_values = File.Exists(FileName)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName))
            : new Dictionary<string, string>();

        public static bool HasKey(string key)
        {
            return s_values.ContainsKey(key);
        }

        public static string GetString(string key)
        {
            string value;
            return s_values.TryGetValue(key, out value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            s_values[key] = value;
        }

        public static void DeleteAll()
        {
            s_values.Clear();
        }

        public static void Save()
        {
            File.WriteAllText(FileName, JsonSerializer.Serialize(s_values));
        }
    }

    public class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary>
    /// An HTTP GET; a failed connection or a status other than success is reported in error.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient s_client = new HttpClient();
        readonly Task<string> m_request;

        public WWW(string url)
        {
            this.url = url;
            m_request = Get(new Uri(url));
        }

        static async Task<string> Get(Uri uri)
        {
            using (HttpResponseMessage response = await s_client.GetAsync(uri))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return m_request.IsCompleted; } }
        public string error { get { return m_request.IsFaulted ? m_request.Exception.InnerException.Message : null; } }
        public string text { get { return m_request.IsCompletedSuccessfully ? m_request.Result : ""; } }
    }

    public class GameObject
    {
        readonly List<MonoBehaviour> m_components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public string name { get; private set; }
        public bool destroyed { get; internal set; }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the named method, public or not, on each component that has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour component in m_components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                if (method != null)
                    method.Invoke(component, null);
            }
        }
    }

    public class MonoBehaviour
    {
        class Routine
        {
            public IEnumerator enumerator;
            public float resumeTime;
            public bool startedThisFrame;
        }

        readonly List<Routine> m_routines = new List<Routine>();

        public GameObject gameObject { get; internal set; }

        public static void Destroy(GameObject obj)
        {
            obj.destroyed = true;
        }

        /// <summary>
        /// There are no scenes to unload here, so every object already outlives a scene load.
        /// </summary>
        public static void DontDestroyOnLoad(GameObject obj)
        {
        }

        /// <summary>
        /// Runs the coroutine to its first yield, as the engine does; StepCoroutines goes on with it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Routine started = new Routine { enumerator = routine, startedThisFrame = true };
            m_routines.Add(started);
            Step(started);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            m_routines.RemoveAll(running => running.enumerator == routine);
        }

        /// <summary>
        /// The engine's coroutine step of one frame, after Update: each running coroutine whose wait is
        /// over goes on to its next yield; one started in this frame waits for the next.
        /// </summary>
        public void StepCoroutines()
        {
            foreach (Routine routine in m_routines.ToArray())
            {
                if (routine.startedThisFrame)
                    routine.startedThisFrame = false;
                else if (m_routines.Contains(routine) && Time.time >= routine.resumeTime)
                    Step(routine);
            }
        }

        void Step(Routine routine)
        {
            if (routine.enumerator.MoveNext() == false)
            {
                m_routines.Remove(routine);
                return;
            }
            WaitForSeconds wait = routine.enumerator.Current as WaitForSeconds;
            routine.resumeTime = wait == null ? 0.0f : Time.time + wait.m_seconds;
        }
    }
}
