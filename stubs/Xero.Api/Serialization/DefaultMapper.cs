// Stand-in for the Xero .NET SDK and the Xero API: the JSON mapper (Xero's field names, enums as Xero's names).
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Xero.Api.Serialization
{
    public class DefaultMapper
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss",
            Converters = { new StringEnumConverter() },
        };

        public string To<T>(T value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public T From<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
