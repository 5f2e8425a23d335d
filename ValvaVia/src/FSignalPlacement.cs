using System;
using System.Collections.Generic;
using UnityEngine;

// Unity serialized signal placement, wiring an output pin of one endpoint to an input pin of another.
[Serializable]
[ExecuteInEditMode]
public class FSignalPlacement : MonoBehaviour
{
    [SerializeField] public FSignalEndpoint From;
    [SerializeField] public string FromPinName;

    [SerializeField] public FSignalEndpoint To;    
    [SerializeField] public string ToPinName;

    [SerializeField] public bool CameraReveal;
    /// <summary>
    /// Serialized into the runtime signal, where it is saved only in save version 2 and later.
    /// </summary>
    [SerializeField] public bool SecretDiscovered;  // indicates if this signal provides a view of a STG door

    [SerializeField] public bool ShowTriggerList = false;

    /// <summary>
    /// Passed on as the signal's FlagIndex; saves older than version 1 load it as 0.
    /// </summary>
    [SerializeField] public int FlagIndex = 0;

    [SerializeField] public List<FTriggerSignalPlacement> TriggerSignalPlacements;

    // Cached values
    private const string cNonePinName = "None";

    // Properties
    public string[] FromPinChoices { get; protected set; }
    /// <summary>
    /// Pin names offered for choosing in the editor; cNonePinName marks no selection.
    /// </summary>
    public string[] ToPinChoices { get; protected set; }    
}
