using System;
using Configurations.Model.Id;
using Newtonsoft.Json;

namespace Configurations.Model
{
    /// <summary>
    /// Base of every configuration in the data file. Each has a unique id; other
    /// configurations refer to it by that id.
    /// </summary>
    public abstract class GameConfiguration
    {
        [JsonProperty("id")]
        public ConfigurationId id;

        [JsonProperty("name")]
        private readonly string name;

        /// <summary>Display name; the id when the data file gives none.</summary>
        public string Name => string.IsNullOrEmpty(name) ? id.ToString() : name;
    }

    /// <summary>Groups the fields that follow it in a configuration editor.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ConfigHeaderAttribute : Attribute
    {
        public ConfigHeaderAttribute(string header)
        {
            Header = header;
        }

        public string Header { get; }
    }
}
