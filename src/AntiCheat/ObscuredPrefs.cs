using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace ObvaNex.AntiCheat
{
    /// <summary>
    /// PlayerPrefs whose keys and values are stored xor-ed with a key and Base64 encoded, so a
    /// player cannot read or edit them by hand.
    /// </summary>
    static class ObscuredPrefs
    {
        static readonly byte[] s_cryptoKey = Encoding.UTF8.GetBytes("ObvaNex.AntiCheat");

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(Obscure(key));
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(Obscure(key), Obscure(value));
        }

        /// <summary>
        /// Throws on a stored value that is not in the obscured form.
        /// </summary>
        public static string GetString(string key)
        {
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(PlayerPrefs.GetString(Obscure(key)))));
        }

        public static void SetDouble(string key, double value)
        {
            SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static double GetDouble(string key)
        {
            return double.Parse(GetString(key), CultureInfo.InvariantCulture);
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }

        static string Obscure(string value)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value)));
        }

        static byte[] Xor(byte[] data)
        {
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] ^= s_cryptoKey[i % s_cryptoKey.Length];
            }
            return data;
        }
    }
}
