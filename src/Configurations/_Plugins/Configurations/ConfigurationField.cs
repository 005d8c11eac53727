using System;
using Configurations.Model;
using Configurations.Model.Id;
using Configurations.Scriptable;
using UnityEngine;

namespace Configurations
{
    /// <summary>An inspector field that holds the id of a configuration in the data file.</summary>
    [Serializable]
    public class ConfigurationField
    {
        [SerializeField] private string id;

        public string GetValue() => id;

        public T Get<T>() where T : GameConfiguration =>
            string.IsNullOrEmpty(id) ? null : ConfigurationDatabase.Get<T>(new ConfigurationId(id));
    }

    [Serializable]
    public class ConfigurationField<T> : ConfigurationField where T : GameConfiguration
    {
        public T Get() => Get<T>();
    }

    /// <summary>The configuration type an inspector field picks from.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ConfigurationTypeAttribute : Attribute
    {
        public ConfigurationTypeAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}
