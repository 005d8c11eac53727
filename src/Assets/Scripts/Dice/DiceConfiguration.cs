/*
 * Serializable pairing of a die face value with an Euler-angle rotation.
 */
using System;
using UnityEngine;

[Serializable]
public struct DiceFaceRotation
{
    public int Value;
    public Vector3 EulerAngles;
}
