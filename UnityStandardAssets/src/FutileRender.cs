/*
 * Unity component that survives scene loads and asks Futile to render after its camera has
 * rendered.
 */
using System;
using UnityEngine;

public class FutileRender : MonoBehaviour
{
	public void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	public void OnPostRender()
	{
		Futile.Instance.Render();
	}
}
