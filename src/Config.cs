/*
 * Holds a version number, an analytics switch and string key pairs.
 */
using System.Collections.Generic;

namespace ObvaNex
{
    class Config
    {
        public int version;
        public bool enableAnalitics;
        public Dictionary<string, string> keys;
    }
}
