/*
 * Holds a single AnimationCurve that can be edited in the Inspector.
 */
using UnityEngine;

public class FSingleAnimCurve : MonoBehaviour 
{
	public AnimationCurve Curve;
}
