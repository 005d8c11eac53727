using Configurations.Unity;
using UnityEngine;

namespace Configurations.Model.Types
{
    /// <summary>Key of a sprite in the project's sprite atlas.</summary>
    public sealed class SpriteId
    {
        public SpriteId(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public override string ToString() => Key;
    }

    /// <summary>Key of an asset in an <see cref="AssetRegistry"/>.</summary>
    public sealed class AssetId
    {
        public AssetId(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public T Get<T>(AssetRegistry registry) where T : Object => registry != null ? registry.Get<T>(Key) : null;

        public override string ToString() => Key;
    }

    /// <summary>A colour as the data file writes it ("#RRGGBB" or "#RRGGBBAA").</summary>
    public readonly struct ColorData
    {
        public readonly float R, G, B, A;

        public ColorData(float r, float g, float b, float a)
        {
            R = r; G = g; B = b; A = a;
        }

        public static implicit operator Color(ColorData c) => new Color(c.R, c.G, c.B, c.A);
    }
}
