using UnityEngine;

// Marker component
public class FProjectorMaterialIsUnique : MonoBehaviour
{
}
