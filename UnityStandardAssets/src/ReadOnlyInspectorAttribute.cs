/*
 * An empty PropertyAttribute that only marks serialized fields.
 */
using UnityEngine;

public class ReadOnlyInspectorAttribute : PropertyAttribute
{
}
