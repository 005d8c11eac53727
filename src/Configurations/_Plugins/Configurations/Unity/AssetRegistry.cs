/*
 * Maps keys to assets through a serialized list that Get scans in order. The first entry with an
 * equal key decides the result: if its asset is not a T, Get returns null even when a later entry
 * would match.
 */
using System;
using UnityEngine;

namespace Configurations.Unity
{
    /// <summary>Maps the asset keys used in the data file to project assets (prefabs, sprites).</summary>
    [CreateAssetMenu(fileName = "AssetRegistry", menuName = "Configurations/Asset Registry")]
    public sealed class AssetRegistry : ScriptableObject
    {
        [Serializable]
        public sealed class Entry
        {
            public string Key;
            public UnityEngine.Object Asset;
        }

        [SerializeField] private Entry[] entries = new Entry[0];

        public T Get<T>(string key) where T : UnityEngine.Object
        {
            foreach (var entry in entries)
                if (entry != null && entry.Key == key)
                    return entry.Asset as T;
            return null;
        }
    }
}
