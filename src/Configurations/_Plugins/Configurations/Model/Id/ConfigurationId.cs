/*
 * An immutable string key for configurations. Null and empty values are treated the same in
 * equality, hashing and ToString, so default, Invalid and new ConfigurationId("") are all equal.
 */
using System;

namespace Configurations.Model.Id
{
    /// <summary>The string id of a configuration. Empty means invalid.</summary>
    public readonly struct ConfigurationId : IEquatable<ConfigurationId>
    {
        public static readonly ConfigurationId Invalid = default;

        private readonly string _value;

        public ConfigurationId(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Null is mapped to empty before comparing, so equality stays consistent with GetHashCode
        /// below.
        /// </summary>
        public bool Equals(ConfigurationId other) => string.Equals(_value ?? string.Empty, other._value ?? string.Empty);
        public override bool Equals(object obj) => obj is ConfigurationId other && Equals(other);
        public override int GetHashCode() => (_value ?? string.Empty).GetHashCode();
        public override string ToString() => _value ?? string.Empty;

        public static bool operator ==(ConfigurationId a, ConfigurationId b) => a.Equals(b);
        public static bool operator !=(ConfigurationId a, ConfigurationId b) => !a.Equals(b);
    }
}
