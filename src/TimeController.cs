using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObvaNex
{
    /// <summary>
    /// Time controller to handle timer and coroutine stuff
    /// </summary>
    class TimeController
    {
        /// <summary>
        /// Callbacks due on the main loop, drained in Update.
        /// </summary>
        static List<ActionHolder> s_callbacks = new List<ActionHolder>();
        /// <summary>
        /// Callbacks queued from other threads; Update moves them to s_callbacks under a lock.
        /// </summary>
        static List<ActionHolder> s_syncCallbacks = new List<ActionHolder>();

        /// <summary>
        /// Coroutine start and stop requests are buffered and applied in Update, because
        /// StartCoroutine needs the owning MonoBehaviour.
        /// </summary>
        static List<IEnumerator> s_coroutinesToStart = new List<IEnumerator>();
        static List<IEnumerator> s_coroutinesToStop = new List<IEnumerator>();

        public static Action onApplicationQuit;
        public static Action onUpdate;

        /// <summary>
        /// Adds a callback to invoke after the given delay of time in seconds.
        /// </summary>
        /// <returns>Action holder.</returns>
        /// <param name="delay">Delay in seconds.</param>
        /// <param name="callback">Callback to invoke,
        /// should be a method without arguments ie. Action/Sction{} type</param>
        public static ActionHolder AddCallback(float delay, Action callback)
        {
            // A null callback is ignored and null is returned, so callers must check the holder.
            if (callback == null)
                return null;

			// Uses real time since startup, so the delay is unaffected by Time.timeScale or
			// pauses.
			ActionHolder holder = new ActionHolder(Time.realtimeSinceStartup + delay, callback);
			// main thread case - we can safe operate with collections
			s_callbacks.Add(holder);

            return holder;
        }

        /// <summary>
        /// Runs the coroutine.
        /// </summary>
        /// <returns>Interator holder</returns>
        /// <param name="coroutine">Coroutine.</param>
        public static IEnumerator RunCoroutine(IEnumerator coroutine)
        {
            if (coroutine == null)
            {
                // Null gives null; any other coroutine is returned as is, for a later RemoveCoroutine.
                return null;
            }

			// main thread case - we can safe operate with collections
			s_coroutinesToStart.Add(coroutine);

            return coroutine;
        }

        /// <summary>
        /// Stops the coroutine.
        /// </summary>
        /// <param name="coroutine">Coroutine.</param>
        public static void RemoveCoroutine(IEnumerator coroutine)
        {
            if (coroutine == null)
            {
                return;
            }
			// A coroutine queued to stop in the same frame it was queued to start is started
			// first, then stopped.
			s_coroutinesToStop.Add(coroutine);
        }

		public void OnApplicationQuit()
        {
            if (onApplicationQuit != null)
                onApplicationQuit.SafeCall();
        }

		public void Update(MonoBehaviour owner)
        {
            // We should't add callbacks in these threads, so we need to put them in main thread
            if (s_syncCallbacks.Count > 0)
            {
                // Count is read before locking; a callback added just after the check waits until
                // the next frame.
                lock (s_syncCallbacks)
                {
                    s_callbacks.AddRange(s_syncCallbacks);
                    s_syncCallbacks.Clear();
                }
            }

            // process callbacks if any
            if (s_callbacks.Count > 0)
            {
                // create temp list have no synch issues with callbacks chains
                // eg: callback with delay==0 will be able to add new callback
                List<ActionHolder> tmpCallbacks = new List<ActionHolder>();
                // Iterating a copy lets callbacks add or remove callbacks without invalidating the
                // enumeration.
                tmpCallbacks.AddRange(s_callbacks);

                foreach (ActionHolder holder in tmpCallbacks)
                {
                    // check is it time to call callback
                    if (!holder.IsReady())
                        continue;

                    // remove callback before call
                    s_callbacks.Remove(holder);

                    //and call it
                    holder.Call();
                }
            }

			// process coroutines if any
            if (s_coroutinesToStart.Count > 0)
            {
                // Starts run before stops, so a restart request in one frame stops the old
                // enumerator after the new one has started.
                for (int i = 0; i < s_coroutinesToStart.Count; ++i)
                {
                    owner.StartCoroutine(s_coroutinesToStart[i]);
                }
                s_coroutinesToStart.Clear();
            }

            if (s_coroutinesToStop.Count > 0)
            {
                for (int i = 0; i < s_coroutinesToStop.Count; ++i)
                {
                    owner.StopCoroutine(s_coroutinesToStop[i]);
                }
                s_coroutinesToStop.Clear();
            }

            onUpdate.Call();
        }
    }
}
