/*
 * Wraps ObscuredPrefs storage: objects are stored as JSON strings and doubles directly, and every
 * write is followed by Save. The two reads catch exceptions, log them and return a default, so a
 * missing key or an unparsable entry yields default(T) or 0.0, while HasKey and both writes let
 * exceptions propagate to the caller.
 */
using ObvaNex.AntiCheat;
using UnityEngine;

namespace ObvaNex
{
    static class TryCatchObscuredPrefs
    {
        public static bool HasKey(string key)
        {
            return ObscuredPrefs.HasKey(key);
        }

        public static void SaveObject(string key, object obj)
        {
            ObscuredPrefs.SetString(key, JSON.Serialize(obj));
            ObscuredPrefs.Save();
        }

        public static T LoadObject<T>(string key)
        {
            try
            {
                if (ObscuredPrefs.HasKey(key))
                {
                    string serializeData = ObscuredPrefs.GetString(key);
                    // An empty stored string is treated like a missing key and never reaches the
                    // parser.
                    if (string.IsNullOrEmpty(serializeData) == false)
                    {
                        return JSON.Parse<T>(serializeData);
                    }
                }
                return default(T);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return default(T);
            }
        }

        public static double GetDouble(string key)
        {
            try
            {
                return ObscuredPrefs.GetDouble(key);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return 0.0d;
            }
        }

        public static void SetDoubleAndSave(string key, double value)
        {
            ObscuredPrefs.SetDouble(key, value);
            ObscuredPrefs.Save();
        }
    }
}
