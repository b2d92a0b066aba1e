// Stand-in for the maker's shared library: JSON comparison and deep copies.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Core.Shared.Utilities.Json
{
    public static class JsonUtils
    {
        public static JsonSerializerOptions Options { get; } = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new JsonStringEnumConverter() }
        };

        public static string Serialize(object value) => JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options);

        public static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        /// <summary>
        /// True when both serialize to the same JSON.
        /// </summary>
        public static bool AreJsonEqual(object first, object second) => Serialize(first) == Serialize(second);
    }
}

namespace Core.Shared.Utilities.Configuration
{
    using Core.Shared.Utilities.Json;

    public static class Mapper
    {
        /// <summary>
        /// A deep copy made through JSON, so the copy shares nothing with the source.
        /// </summary>
        public static T CloneTo<T>(this object source) => JsonUtils.Deserialize<T>(JsonUtils.Serialize(source));
    }
}
