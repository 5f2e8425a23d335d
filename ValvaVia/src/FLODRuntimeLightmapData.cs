/*
 * Reapplies saved lightmap settings to mesh renderers when the component starts. Each entry in
 * UpdateList pairs a renderer with a lightmap index and a scale-offset, and Start copies both
 * values onto that renderer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FLODRuntimeLightmapData : MonoBehaviour
{
    [Serializable]
    public class Entry
    {
        public MeshRenderer Renderer = null;
        public int Index = 0;
        public Vector4 ScaleOffset = Vector4.zero;
    }

    public List<Entry> UpdateList = new List<Entry>();

    // Use this for initialization
    public void Start()
    {
        for (int i = 0; i < UpdateList.Count; i++)
        {
            Entry fe = UpdateList[i];
            // Null entries and entries with no renderer are skipped rather than throwing, so gaps
            // in the list leave the other entries unaffected.
            if (fe != null)
            {
                if (fe.Renderer != null)
                {
                    fe.Renderer.lightmapIndex = fe.Index;
                    fe.Renderer.lightmapScaleOffset = fe.ScaleOffset;
                }
            }
        }
    }
}
