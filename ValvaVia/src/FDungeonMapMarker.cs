/*
 * Plain data for a map marker: sprite name, unit and a separate position.
 */
using UnityEngine;

public class FDungeonMapMarker {

    public string SpriteName { get; set; }
    public FUnit Unit { get; set; }
    public Vector3 NonUnitSimPosition { get; set; }

}
