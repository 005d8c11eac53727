/*
 * Defines a resource configuration, a requirement struct pairing a resource with an amount, and a
 * Json.NET converter for that struct. The converter writes a compact "id:amount" string and reads
 * a null token, that string form, or an object with resource and amount keys. Because the struct's
 * fields are readonly, reading builds the value by reflection on a boxed copy. A resource
 * reference is read as a new instance of the field's type whose only set field is its
 * configuration id.
 */
using Configurations.Model;
using Configurations.Model.Id;
using Configurations.Model.Serialization;
using Configurations.Model.Types;
using Newtonsoft.Json;
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// A generic game resource (Gold, Mana, Food, Wood, etc.)
public sealed class GameResource : GameConfiguration
{
    public readonly string NameKey;
    public readonly SpriteId iconId;
}

/// A single resource requirement entry — resource config + amount.
public struct ResourceRequierement
{
    public readonly GameResource resource;
    public readonly int amount;

    /// <summary>
    /// A missing resource prints as "Invalid", so a default requirement shows "Invalid: 0".
    /// </summary>
    public override string ToString() => $"{resource?.Name ?? "Invalid"}: {amount}";
}

// ─────────────────────────────────────────────────────────────────────────────
//  JSON CONVERTER
// ─────────────────────────────────────────────────────────────────────────────

/// Deserializes <see cref="ResourceRequierement"/> from three possible formats:
///  1. Compact string  : "Gold:2"  (most concise)
///  2. Object          : { "resource": "Gold", "amount": 2 }
///  3. Null / missing  : zero value
[ConfigurationConverter]
public sealed class ResourceRequierementJsonConverter : JsonConverter<ResourceRequierement>
{
    // Cache reflection FieldInfos once at type init
    private static readonly FieldInfo s_resource = typeof(ResourceRequierement)
                                                       .GetField("resource",
                                                                 BindingFlags.Public | BindingFlags.Instance);
    /// <summary>
    /// Field lookups are by exact name, so renaming resource or amount in the struct, or id in the
    /// base configuration, leaves these lookups empty.
    /// </summary>
    private static readonly FieldInfo s_amount   = typeof(ResourceRequierement)
                                                       .GetField("amount",
                                                                 BindingFlags.Public | BindingFlags.Instance);
    private static readonly FieldInfo s_configId = typeof(GameConfiguration)
                                                       .GetField("id",
                                                                 BindingFlags.Public | BindingFlags.Instance);

    public override void WriteJson(JsonWriter writer, ResourceRequierement value, JsonSerializer serializer)
    {
        // Compact format: "ResourceName:Amount"
        string name = value.resource?.id.ToString() ?? "null";
        // A resource with id Gold and amount 2 writes "Gold:2"; a null resource writes "null:2",
        // which the read path maps back to no resource.
        writer.WriteValue($"{name}:{value.amount}");
    }

    public override ResourceRequierement ReadJson(JsonReader reader,
                                                   Type objectType,
                                                   ResourceRequierement existingValue,
                                                   bool hasExistingValue,
                                                   JsonSerializer serializer)
    {
        // A null token yields the default value: no resource and amount 0.
        if (reader.TokenType == JsonToken.Null)
            return default;

        // ── Compact string: "Gold:2" ──────────────────────────────────────────
        if (reader.TokenType == JsonToken.String)
            return ReadCompact((string)reader.Value);

        // ── Legacy object: { "resource": "Gold", "amount": 2 } ───────────────
        if (reader.TokenType == JsonToken.StartObject)
            return ReadLegacyObject(reader);

        // Any other token type, such as a bare number, also yields the default value.
        return default;
    }

    // ─────────────────────────────────────────────────────────────────────────

    private ResourceRequierement ReadCompact(string str)
    {
        // Format: "ResourceName:Amount"
        int sep = str.LastIndexOf(':');
        // The last colon splits the text, so "a:b:3" gives id "a:b" and amount 3. Text with no
        // colon, such as "5", gives no id and amount 5; a leading colon (":5") also gives no id,
        // and the whole text ":5" then fails to parse as a number.
        string idPart = sep > 0 ? str.Substring(0, sep)          : null;
        string amtPart = sep > 0 ? str.Substring(sep + 1) : str;

        int amount = 0;
        // A failed parse leaves amount at 0, so "Gold:x" reads as Gold with 0 and raises no error.
        int.TryParse(amtPart, out amount);

        return BuildValue(idPart, amount);
    }

    private ResourceRequierement ReadLegacyObject(JsonReader reader)
    {
        // Loading the object consumes it, leaving the reader at its closing token as the
        // serializer expects.
        var obj = JObject.Load(reader);

        string resourceIdStr = null;
        // A resource value that is not a string, such as a number, is ignored and the result has
        // no resource.
        if (obj.TryGetValue("resource", out JToken res) && res.Type == JTokenType.String)
            resourceIdStr = res.Value<string>();

        int amount = 0;
        if (obj.TryGetValue("amount", out JToken amt))
            amount = amt.Value<int>();

        return BuildValue(resourceIdStr, amount);
    }

    private ResourceRequierement BuildValue(string resourceIdStr, int amount)
    {
        // The struct is boxed so that SetValue writes into this one box; setting fields on an
        // unboxed struct would change a temporary copy.
        object result = default(ResourceRequierement);
        s_amount.SetValue(result, amount);

        // The literal "null" is the marker WriteJson emits for a missing resource.
        if (!string.IsNullOrEmpty(resourceIdStr) && resourceIdStr != "null")
        {
            // A fresh instance of the field's type is created and only its id is set; every other
            // field keeps its default.
            var refObj = Activator.CreateInstance(s_resource.FieldType);
            s_configId.SetValue(refObj, new ConfigurationId(resourceIdStr));
            s_resource.SetValue(result, refObj);
        }

        return (ResourceRequierement)result;
    }
}
