/*
 * Keeps one object of type T in memory, seeded from the cache, then from an optional default
 * factory, and refreshed from the server through the base Loader. Get returns the current object
 * at once and, when the expiry has passed or nothing was cached, starts a background refresh whose
 * successful result replaces the object, is cached and is passed to LoadedEvent.
 */
using System;

namespace ObvaNex.Web
{
    class ObjectLoader<T> : Loader
        where T: class
    {
        public delegate T InitDefaultHandler();
        public InitDefaultHandler InitDefaultCallback;
        
        public Action<T> LoadedEvent;
        T m_obj;

        public ObjectLoader(string serializeKey, TimeSpan? interval = null) : 
            base(serializeKey, interval)
        {
        }

        void SetObj(T obj)
        {
            m_obj = obj;
            SaveToCache(m_obj);
        }

        T InitDefault()
        {
            if (InitDefaultCallback != null)
            {
                return InitDefaultCallback();
            }

            return null;
        }

        void LoadFromServer()
        {
            Core.Instance.Debug(typeof(T).Name + " start loading from server");

            if (m_expireInterval != null)
            {
                // The expiry is pushed forward and saved before the request starts, so a failed
                // download still waits a full interval before Get tries again.
                m_expireTimer.SetExpireTimeByInterval(m_expireInterval.Value);
                SaveExpireTime();
            }
            // check internet connection
            ConnectionUtils.IsInternetAccessAvailable((internetAvailable) => {
                if (internetAvailable)
                {
                    // request data from server
                    Load<T>((obj, isErrorExists) => {

                        // On error the object and cache stay as they were and LoadedEvent is not
                        // raised.
                        if (isErrorExists == false)
                        {
                            // cerver data loaded, we will cache it
                            SetObj(obj);
                            LoadedEvent.Call(obj);
                        }
                    });
                }
                else
                {
                    Core.Instance.Debug("internet - NOT Available");
                    // Without connectivity listeners get the cached or default object.
                    LoadedEvent.Call(m_obj);
                }
            }, 2.0f /* timeout */);
        }

        public void Load()
        {
            m_obj = Get();
        }

        public T Get()
        {
            if (m_obj == null)
            {
                m_obj = LoadFromCache<T>();
                if (m_obj == null)
                {
                    // With no cache, the default, which may be null, is stored and returned at
                    // once while the server load runs in the background.
                    SetObj(InitDefault());
                    LoadFromServer();
                    return m_obj;
                }
            }

            // if cached version of the object expired we will reload it
            if (Expired)
            {
                LoadFromServer();
            }
            return m_obj;
        }
    }
}
