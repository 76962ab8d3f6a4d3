/*
 * Wraps Json.NET's JsonConvert so the rest of the code parses and serializes JSON through one
 * place.
 */
using Newtonsoft.Json;

namespace ObvaNex
{
    static class JSON
    {
        public static T Parse<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
