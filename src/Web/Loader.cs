/*
 * Fetches JSON documents over HTTP, parses them into objects and caches the results in
 * ObscuredPrefs under a key, with an optional persisted expiry time. Load builds a URL from Core
 * settings and the cache key, LoadFromWeb starts a WWW request and hands a polling coroutine to
 * TimeController, and the coroutine reports the text or an error code to a DataEvent callback. On
 * success the parsed object is cached; on failure the cached copy is returned instead and flagged
 * as an error. The expiry time is stored under the cache key plus a suffix, so it survives
 * restarts.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObvaNex.Web
{
    public enum DataLocation
    {
        Reserved = 0,
        Url = 1,
        File = 2,
        Resource = 3,
        Prefs = 4
    }

    class Loader
    {
        public Action TimerExpiredEvent;
        string m_serializeCacheKey;
        string m_serializeExpireTimeKey;
        protected LongPeriodExpireTimer m_expireTimer;
        protected TimeSpan? m_expireInterval;
        /// <summary>
        /// Error is 0 on success, 1 when WWW reports an error and 2 when starting the request
        /// throws; in the error cases data holds the message.
        /// </summary>
        public delegate void DataEvent(string key, string data, int error);

        public Loader(string serializeKey, TimeSpan? interval = null)
        {
            m_serializeCacheKey = serializeKey;
            m_expireInterval = interval;
            // Expiry is tracked only when both a key and an interval are given; otherwise
            // m_expireTimer stays null and Expired is always false.
            if (serializeKey != null && interval.HasValue)
            {
                m_serializeExpireTimeKey = m_serializeCacheKey + "_expireTime";
                m_expireTimer = new LongPeriodExpireTimer();
                if (TryCatchObscuredPrefs.HasKey(m_serializeExpireTimeKey))
                {
                    m_expireTimer.expireTime = TryCatchObscuredPrefs.GetDouble(m_serializeExpireTimeKey);
                }
                else
                {
                    // A first run stores expiry 0, so the loader counts as expired at once and
                    // that value is persisted for later runs.
                    m_expireTimer.expireTime = 0.0;
                    SaveExpireTime();
                }
                m_expireTimer.timerIntervalExpireEvent += ExpireTimeIntervalExpired;
            }
        }

        public bool LoadInProgress { get; private set; }

        public bool Expired
        {
            get
            {
                return m_expireTimer != null && m_expireTimer.expired;
            }
        }

        public T LoadFromCache<T>()
        {
            if (string.IsNullOrEmpty(m_serializeCacheKey) == false)
            {
                return TryCatchObscuredPrefs.LoadObject<T>(m_serializeCacheKey);
            }
            return default(T);
        }

        protected virtual void ExpireTimeIntervalExpired()
        {
            TimerExpiredEvent.SafeCall();
        }

        protected void SaveExpireTime()
        {
            if (string.IsNullOrEmpty(m_serializeExpireTimeKey) == false)
            {
                TryCatchObscuredPrefs.SetDoubleAndSave(m_serializeExpireTimeKey, m_expireTimer.expireTime);
            }
        }

        public void SaveToCache(object obj)
        {
            if (string.IsNullOrEmpty(m_serializeCacheKey) == false)
            {
                TryCatchObscuredPrefs.SaveObject(m_serializeCacheKey, obj);
            }
        }

        string GetPlatformUrl()
        {
            if (Core.Instance.DifferentPlatforms == false)
            {
                // The appended tick count makes the query string differ on every call, e.g. key
                // cfg gives Url/cfg.json?ticks.
                return string.Format("{0}/{1}.json?{2}", Core.Instance.Url, m_serializeCacheKey, DateTime.Now.Ticks);
            }

            return string.Format("{0}/{1}/{2}.json?{3}", Core.Instance.Url, Core.Instance.PlatformStr, m_serializeCacheKey, DateTime.Now.Ticks);
        }

        public static string LoadData(string path, DataLocation location, DataEvent completeCallback = null)
        {
            switch (location)
            {
                case DataLocation.Url:
                    LoadFromWeb(path, completeCallback);
                    break;
            }

            // Always returns an empty string; results arrive only through the callback, and
            // locations other than Url start nothing and never call it.
            return "";
        }

        private static IEnumerator LoadWWW(WWW www, DataEvent completeCallback)
        {
            while (true)
            {
                // Polls once per frame until the request finishes.
                yield return null;
                if (www.isDone)
                    break;
            }

            if (www.error != null)
            {
                completeCallback(www.url, "Web error: " + www.error, 1);
                yield break;
            }
            completeCallback(www.url, www.text, 0);
        }

        static void LoadFromWeb(string path, DataEvent completeCallback)
        {
            try
            {
                Core.Instance.Debug("Load url: " + path);
                WWW www = new WWW(path);
                TimeController.RunCoroutine(LoadWWW(www, completeCallback));
            }
            catch(Exception ex)
            {
                Core.Instance.Debug("Load failed - " + ex.Message);
                // Here the callback runs synchronously, before LoadData returns to Load.
                completeCallback(path, ex.Message, 2);
            }
        }

        public void Load<T>(Action<T, bool> complete) where T : class
        {
            // A call made while a request is pending is dropped, and its complete callback is
            // never invoked.
            if (LoadInProgress)
            {
                return;
            }

            LoadInProgress = true;
            string url = GetPlatformUrl();
            LoadData(url, DataLocation.Url, (key, data, error) =>
            {
                Core.Instance.Debug("Load compete");
                T obj;
                bool isError = false;
                if (error == 0)
                {
                    try
                    {
                        obj = JSON.Parse<T>(data);
                        SaveToCache(obj);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        // A parse failure falls back to the cached object, which is default(T) if
                        // nothing was cached.
                        obj = LoadFromCache<T>();
                        isError = true;
                    }
                }
                else
                {
                    Core.Instance.Error("Error:" + error);
                    Core.Instance.Debug("Load compete");
                    obj = LoadFromCache<T>();
                    isError = true;
                }
                // Cleared before complete runs, so the callback itself can start another Load.
                LoadInProgress = false;
                complete.Call(obj, isError);
            });
        }
    }
}
