using System;
using System.Text.RegularExpressions;
using UnityEngine;

public struct ForceData 
{ 
    /// <summary>
    /// The comment says direction, yet the field is a Vector3 named Position.
    /// </summary>
    public Vector3 Position; // Holds the force direction
    public Vector2Int ForceRange; // Min/Max for the primary modifier
    public Vector2Int TorqueForceRange; // Min/Max for the torque modifier
    public float ExplosionRange; // How far should the explosion blast pieces
    public float UpwardsModifier;
}

[Serializable]
[Flags]
public enum TriggerCondition {
   /// <summary>
   /// Each trigger is its own bit, so one value can combine several.
   /// </summary>
   OnAwake = 1<<0,
   OnStart = 1<<1,
   OnEnable = 1<<2,
   OnDisable = 1<<3,
   OnDestroy = 1<<4,
   OnCallback = 1<<5,
}

/// <summary>
/// Lists the same triggers as TriggerCondition but with plain sequential values, so it cannot be
/// combined.
/// </summary>
public enum TriggerType {
    OnAwake,
    OnStart,
    OnEnable,
    OnDisable,
    OnDestroy,
    OnCallback
}

public static class GameConstants
{
    public static class Regexes
    {
        /// <summary>
        /// An escaped unicode character such as \u0041; the "Value" group holds its hex code.
        /// </summary>
        public static readonly Regex UnicodeReplacement = new Regex(@"\\u(?<Value>[0-9a-fA-F]{4})");
    }
}
