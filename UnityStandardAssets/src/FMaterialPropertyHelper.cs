/*
 * Exposes the recursive material alpha of a GameObject as a float property so the Go tween library
 * can animate it by name. The extension methods attach the component on demand and start tweens on
 * it, and OnDestroy kills those tweens.
 */
using UnityEngine;

/// <summary>
/// A small class that tracks a few properties
/// so that we can tween them
/// </summary>
public class FMaterialPropertyHelper : MonoBehaviour
{
    public bool AffectTrailsAndParticles = true;
    public bool AffectProjectors = true;
    
	public float Alpha
	{
		get
		{
			var lColor = gameObject.GetMaterialColorRecursive("_Color");
			// Returns 1 when no "_Color" value is found in the hierarchy.
			if (lColor == null) return 1.0f;

			return lColor.Value.a;

		}
		set
		{
			// The two flags decide whether trail/particle and projector materials change as well.
			gameObject.SetAlphaRecursive(value, AffectTrailsAndParticles, AffectProjectors);
		}
	}

    public void OnDestroy()
    {
        Go.killAllAbstractTweensWithTarget(this);
    }

}


public static class FMaterialPropertyHelperExtensions
{	
	public static void FadeAlphaRecursive(this GameObject gameObject, float duration, float initialAlpha, float finalAlpha)
	{
		var container = gameObject.GetOrCreateComponent<FMaterialPropertyHelper>();
		// Sets the start value immediately, so the fade begins at initialAlpha rather than the
		// current alpha.
		container.Alpha = initialAlpha;

		// The property is named by string, so "Alpha" must match the property name exactly.
		Go.to(container, duration, new GoTweenConfig()
			.floatProp("Alpha", finalAlpha));
	}

	public static void FadeAlphaRecursiveAndDisable(this GameObject gameObject, float duration, float finalAlpha)
	{
		var container = gameObject.GetOrCreateComponent<FMaterialPropertyHelper>();
		Go.to(container, duration, new GoTweenConfig()
			.floatProp("Alpha", finalAlpha))
			.setOnCompleteHandler(x =>
				{
					gameObject.SetActive(false);
				});
	}

	public static void FadeAlphaRecursive(this GameObject gameObject, float duration, float finalAlpha)
	{
		var container = gameObject.GetOrCreateComponent<FMaterialPropertyHelper>();
		Go.to(container, duration, new GoTweenConfig()
			.floatProp("Alpha", finalAlpha));
	}

    public static void StopAllMaterialHelperTweens(this GameObject gameObject)
    {
        var container = gameObject.GetComponent<FMaterialPropertyHelper>();
        // A missing component means no tweens were started through these helpers.
        if(container == null) return;
        Go.killAllAbstractTweensWithTarget(container);
    }

}
