/*
 * Nested serializable dictionaries: string keys map to tables of GameObjects keyed by uint.
 */
using System;
using UnityEngine;

[Serializable]
public class FIsoLayerIndex : FSerializeableDictionary<uint, GameObject>
{
}

[Serializable]
public class FIsoLayers : FSerializeableDictionary<string, FIsoLayerIndex>
{
}
