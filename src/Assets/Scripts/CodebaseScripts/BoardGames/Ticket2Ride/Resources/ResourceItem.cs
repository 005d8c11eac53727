/*
 * Serializable string id and count, read-only through properties.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class ResourceItem
{
    [SerializeField]
    private string id = "bot";

    [SerializeField]
    private int count ;

    public string Id => id;
    public int Count => count;
}
