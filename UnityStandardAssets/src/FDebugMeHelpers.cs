/*
 * Debugging hooks whose bodies are empty, so calling either does nothing.
 */
using System.Collections.Generic;
using UnityEngine;


public class FDebugMeHelpers
{
    public static void DebugMeBreakpoint()
    {
    }

    public static void SetDebugRecursive(FNode node, Vector2 point, List<FNode> visited)
    {
    }
}
