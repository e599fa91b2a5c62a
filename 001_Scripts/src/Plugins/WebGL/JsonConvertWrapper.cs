/*
 * Passes JSON text straight to Newtonsoft's JsonConvert to build a T.
 */
using Newtonsoft.Json;

namespace RENNOTIA
{
    public static class JsonConvertWrapper
    {
        public static T DeserializeObject<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
