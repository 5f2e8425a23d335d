using UnityEngine;

/// <summary>
/// Base component for the objects a signal placement wires together: unit placements, signal
/// booleans and rooms. The world casts the endpoint to the concrete kind to find the unit or room.
/// </summary>
public abstract class FSignalEndpoint : MonoBehaviour
{
}
