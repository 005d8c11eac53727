/*
 * Builds a static lookup from ConfigurationId to configuration object out of the JSON text asset,
 * loading it lazily on the first Get. Load finds every non-abstract GameConfiguration subclass in
 * the loaded assemblies and keys it by its short name. It creates one instance per JSON object
 * listed under a matching type key and registers it by id. Then it populates every instance in a
 * second pass, using a serializer with string enums, every converter type marked
 * ConfigurationConverterAttribute, and a resolver that writes readonly fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Configurations.Model;
using Configurations.Model.Id;
using Configurations.Model.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Configurations.Scriptable
{
    /// <summary>
    /// Loads Resources/Configurations.json once: an object whose keys are configuration type
    /// names, each holding a list of configurations. Every configuration is created first and
    /// then filled, so references by id resolve to the same instances in any order.
    /// </summary>
    public static class ConfigurationDatabase
    {
        public const string ResourcePath = "Configurations";

        /// <summary>
        /// Assigned before the asset is read or parsed, so a missing asset or a parse exception is
        /// not retried on later calls, which then just return null.
        /// </summary>
        private static Dictionary<ConfigurationId, GameConfiguration> _byId;

        public static T Get<T>(ConfigurationId id) where T : GameConfiguration => Get(typeof(T), id) as T;

        public static GameConfiguration Get(Type type, ConfigurationId id)
        {
            Load();
            // Null both for an unknown id and for an id whose object is not an instance of the
            // requested type.
            return _byId.TryGetValue(id, out var config) && type.IsInstanceOfType(config) ? config : null;
        }

        private static void Load()
        {
            if (_byId != null)
                return;

            _byId = new Dictionary<ConfigurationId, GameConfiguration>();
            var asset = Resources.Load<TextAsset>(ResourcePath);
            if (asset == null)
            {
                Debug.LogError($"Configurations: Resources/{ResourcePath} not found");
                return;
            }

            // Grouping by the short Name means the JSON keys must equal class names, and
            // same-named classes in different namespaces collapse to whichever is enumerated
            // first.
            var types = AllTypes()
                .Where(t => typeof(GameConfiguration).IsAssignableFrom(t) && !t.IsAbstract)
                .GroupBy(t => t.Name)
                .ToDictionary(g => g.Key, g => g.First());

            var entries = new List<(GameConfiguration config, JObject json)>();
            foreach (var property in JObject.Parse(asset.text).Properties())
            {
                if (!types.TryGetValue(property.Name, out var type))
                {
                    Debug.LogError($"Configurations: unknown configuration type '{property.Name}'");
                    continue;
                }

                foreach (var json in property.Value.Children<JObject>())
                {
                    // Passing true allows non-public parameterless constructors.
                    var config = (GameConfiguration)Activator.CreateInstance(type, true);
                    config.id = new ConfigurationId((string)json["id"]);
                    // A repeated id overwrites the earlier mapping, but both objects stay in
                    // entries and are still populated.
                    _byId[config.id] = config;
                    entries.Add((config, json));
                }
            }

            // A converter that calls Get during Populate finds _byId already set, so Load returns
            // at once and every id from the file is already registered.
            var serializer = JsonSerializer.Create(CreateSettings());
            foreach (var (config, json) in entries)
                serializer.Populate(json.CreateReader(), config);
        }

        private static JsonSerializerSettings CreateSettings()
        {
            var settings = new JsonSerializerSettings { ContractResolver = new ReadonlyFieldsResolver() };
            settings.Converters.Add(new StringEnumConverter());
            // The attribute is matched without inheritance; each marked type needs a parameterless
            // constructor and must be a JsonConverter, or the cast throws.
            foreach (var type in AllTypes().Where(t => t.IsDefined(typeof(ConfigurationConverterAttribute), false)))
                settings.Converters.Add((JsonConverter)Activator.CreateInstance(type));
            return settings;
        }

        private static IEnumerable<Type> AllTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    yield return type;
            }
        }

        // Configuration classes declare their fields readonly: let the loader fill them.
        private sealed class ReadonlyFieldsResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // Json.NET's base resolver treats readonly fields as not writable unless they
                // carry a member attribute, so Populate would otherwise leave them at their
                // defaults.
                if (member is FieldInfo field && field.IsInitOnly)
                    property.Writable = true;
                return property;
            }
        }
    }
}
