using System;
using ObvaNex.Web;

namespace ObvaNex
{
    /// <summary>
    /// Keeps the settings handed on by ObvaNexBehaviour and loads the remote config.
    /// </summary>
    class Core
    {
        static Core s_instance = null;

        ObjectLoader<Config> m_configLoader;

        public static Core Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new Core();
                }
                return s_instance;
            }
        }

        public bool DifferentPlatforms { get; set; }
        public bool DebugMode { get; set; }
        public string Url { get; private set; }
        public string PlatformStr { get { return UnityEngine.Application.platform.ToString(); } }

        /// <summary>
        /// Loads the config from {serverUrl}/{appName}, or from the cache, and loads it again each
        /// time the interval expires.
        /// </summary>
        public void Init(string serverUrl, string appName, string userData, TimeSpan interval)
        {
            Url = serverUrl + "/" + appName;

            m_configLoader = new ObjectLoader<Config>("config", interval);
            m_configLoader.TimerExpiredEvent += m_configLoader.Load;
            m_configLoader.LoadedEvent += OnConfigLoaded;
            m_configLoader.Load();
        }

        void OnConfigLoaded(Config config)
        {
            Debug("Config loaded: " + JSON.Serialize(config));
        }

        public void Debug(string message)
        {
            if (DebugMode)
            {
                UnityEngine.Debug.Log(message);
            }
        }

        public void Error(string message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
