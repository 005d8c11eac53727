/*
 * JSON converters the configuration loader picks up through the marker attribute. String keys are
 * read and written as plain strings. A configuration nested in another is written as its id and
 * resolved on read through ConfigurationDatabase, so readers get the registered instance. Colours
 * are read from hex strings.
 */
using System;
using System.Globalization;
using Configurations.Model.Id;
using Configurations.Model.Types;
using Configurations.Scriptable;
using Newtonsoft.Json;
using UnityEngine;

namespace Configurations.Model.Serialization
{
    /// <summary>Marks a JsonConverter that the configuration loader registers.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationConverterAttribute : Attribute
    {
    }

    /// <summary>Ids and asset keys are plain strings in the data file.</summary>
    [ConfigurationConverter]
    public sealed class StringKeyJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(ConfigurationId) || objectType == typeof(SpriteId) || objectType == typeof(AssetId);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives a null key. Numbers are turned into text with invariant culture,
            // so 42 becomes "42".
            var key = reader.TokenType == JsonToken.Null ? null : Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            // An id is always returned, even for null or empty keys, and those equal
            // ConfigurationId.Invalid. Sprite and asset keys that are empty come back as null
            // instead.
            if (objectType == typeof(ConfigurationId)) return new ConfigurationId(key);
            if (string.IsNullOrEmpty(key)) return null;
            return objectType == typeof(SpriteId) ? new SpriteId(key) : new AssetId(key);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteValue(value?.ToString());
    }

    /// <summary>A configuration referenced from another one is written as its id and read back as the same instance.</summary>
    [ConfigurationConverter]
    public sealed class ConfigurationReferenceJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(GameConfiguration).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            // The token must be a string id. An id with no matching configuration logs an error
            // and yields null rather than throwing.
            var id = new ConfigurationId((string)reader.Value);
            var config = ConfigurationDatabase.Get(objectType, id);
            if (config == null)
                Debug.LogError($"Configurations: no {objectType.Name} with id '{id}'");
            return config;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteValue(((GameConfiguration)value).id.ToString());
    }

    [ConfigurationConverter]
    public sealed class ColorDataJsonConverter : JsonConverter<ColorData>
    {
        public override ColorData ReadJson(JsonReader reader, Type objectType, ColorData existingValue, bool hasExistingValue,
                                           JsonSerializer serializer)
        {
            // A leading '#' is optional. Each two-digit pair becomes a channel from 0 to 1, and a
            // missing pair defaults to 1. For example, "#FF8000" reads as R 1, G 128/255 ≈ 0.502,
            // B 0 and A 1.
            var hex = ((string)reader.Value ?? string.Empty).TrimStart('#');
            float Channel(int i) => hex.Length >= i + 2
                ? int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f
                : 1f;
            return new ColorData(Channel(0), Channel(2), Channel(4), Channel(6));
        }

        public override void WriteJson(JsonWriter writer, ColorData value, JsonSerializer serializer)
        {
            // Channels are clamped to 0..1 and rounded, and alpha is always written. So (1, 0.5,
            // 0, 1) becomes "#FF8000FF", because 0.5 × 255 = 127.5 rounds to 128, which is hex 80.
            int Byte(float f) => Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
            writer.WriteValue($"#{Byte(value.R):X2}{Byte(value.G):X2}{Byte(value.B):X2}{Byte(value.A):X2}");
        }
    }
}
