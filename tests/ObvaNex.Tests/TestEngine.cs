/*
 * Gives each test a fresh frame loop and an HTTP server on a free loopback port. The server
 * answers from the files map and counts requests by path. The constructor resets the static state
 * the code under test keeps between tests, and Dispose closes the server, which ends its thread.
 * RunUntil repeats Frame until a condition holds or a time limit passes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ObvaNex;
using UnityEngine;
using Xunit;

// The code under test keeps its state in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvaNex.Tests
{
    /// <summary>
    /// The engine's frame loop for one test, with the test's own config server on 127.0.0.1.
    /// </summary>
    sealed class TestEngine : IDisposable
    {
        /// <summary>
        /// Shared between the test thread and the Serve thread, so every access holds its lock.
        /// </summary>
        readonly HttpListener m_listener = new HttpListener();
        readonly TimeController m_timeController = new TimeController();
        readonly List<string> m_requests = new List<string>();

        /// <summary>
        /// The owner whose coroutines Frame steps; it stands for the scene object.
        /// </summary>
        public readonly MonoBehaviour owner = new GameObject("owner").AddComponent<MonoBehaviour>();
        public readonly ConcurrentDictionary<string, string> files = new ConcurrentDictionary<string, string>();
        public readonly string url = "http://127.0.0.1:" + FreePort();

        public TestEngine()
        {
            // Coroutines that an earlier test left queued start on an owner of their own and are
            // stepped no more.
            m_timeController.Update(new GameObject("earlier test").AddComponent<MonoBehaviour>());
            // Clears only the in-memory prefs; the file changes only on Save.
            PlayerPrefs.DeleteAll();
            Core.Instance.DifferentPlatforms = false;
            Core.Instance.DebugMode = true;

            // Core.Url is url plus "/app", so serving this path lets the connection check get a
            // successful reply.
            files["/app"] = "app";
            m_listener.Prefixes.Add(url + "/");
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port; the listener is stopped at once so that
            // the port can be given to another listener.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose has closed the listener, this call throws and the thread ends.
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                files.TryGetValue(context.Request.Url.AbsolutePath, out body);
                lock (m_requests)
                {
                    m_requests.Add(context.Request.Url.AbsolutePath);
                }
                // A path missing from files gets 404 with a "not found" body; any other path gets
                // 200 and its text.
                context.Response.StatusCode = body == null ? 404 : 200;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body ?? "not found"));
                context.Response.Close();
            }
        }

        public int Requests(string path)
        {
            lock (m_requests)
            {
                return m_requests.FindAll(request => request == path).Count;
            }
        }

        public void Frame()
        {
            // TimeController.Update comes before StepCoroutines, the same order Program.Main uses.
            // The sleep lets real time pass and the server thread answer.
            m_timeController.Update(owner);
            owner.StepCoroutines();
            Thread.Sleep(5);
        }

        public bool RunUntil(Func<bool> done, double seconds = 5.0)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Returns done() once more after the loop, so a timeout gives false. Passing () =>
            // false makes the call a fixed run of frames.
            while (done() == false && clock.Elapsed.TotalSeconds < seconds)
            {
                Frame();
            }
            return done();
        }

        public static string CaptureLog(Action action)
        {
            StringWriter log = new StringWriter();
            TextWriter output = Console.Out;
            TextWriter error = Console.Error;
            Console.SetOut(log);
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so that a failing action does not leave the console
                // redirected.
                Console.SetOut(output);
                Console.SetError(error);
            }
            return log.ToString();
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
