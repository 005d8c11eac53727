/*
 * Faction settings read from JSON under single-letter keys: a color, a name key and an icon
 * sprite.
 */
using Configurations.Model;
using Configurations.Model.Id;
using Configurations.Model.Types;
using Newtonsoft.Json;
using UnityEngine;

public sealed class FactionConfig : GameConfiguration
{
    [JsonProperty("c")]
    public readonly ColorData Color;

    [JsonProperty("n")]
    public readonly string NameKey;

    [JsonProperty("i")]
    public readonly SpriteId Icon;
}
