/*
 * Watches the public Color each frame and, when it changes, restarts a coroutine that blends the
 * whole object hierarchy from the previous target color to the new one over TweenTime seconds.
 */
using UnityEngine;
using System.Collections;

public class FColorSetter : MonoBehaviour
{
	public Color Color;
	protected Color mColor;

	public float TweenTime = 1;
	protected Coroutine mRoutine;

	void Start()
	{
		SyncColor();
	}

	void Update()
	{
		if (Color != mColor)
		{
			SyncColor();
		}
	}

	/// <summary>
	/// The old target, not the partly blended color on screen, becomes the new start, so a change
	/// mid-tween jumps first.
	/// </summary>
	protected void SyncColor()
	{
		Color oldColor = mColor;
		mColor = Color;

		if (mRoutine != null)
		{
			StopCoroutine(mRoutine);
		}

		mRoutine = StartCoroutine(DoColorChange(oldColor));
	}

	protected IEnumerator DoColorChange(Color startColor)
	{
		float time = 0;
		gameObject.SetColorRecursive(Color.Lerp(startColor, mColor, 0));

		while (time < TweenTime)
		{
			yield return 0;
			time += Time.deltaTime;
			gameObject.SetColorRecursive(Color.Lerp(startColor, mColor, time / TweenTime));
		}
		gameObject.SetColorRecursive(mColor);
	}
}
