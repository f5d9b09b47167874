/*
 * Maps a JSON object's "test" field to the Test property.
 */
using Newtonsoft.Json;

namespace LorreTra
{
    class initialRequestClass
    {
        [JsonProperty("test")]
        public string Test { get; set; }
    }
}
