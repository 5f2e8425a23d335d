// Stand-in for the Unity engine: Camera, a holder for view settings (draws nothing). The point
// conversions are computed from the transform, the view rect and the projection.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static List<Camera> sCameras = new List<Camera>();
		/// <summary>
		/// The field of view is fixed at 60 degrees and has no setter. The engine's Camera has a
		/// settable fieldOfView, whose default is also 60.
		/// </summary>
		const float cFieldOfView = 60f;

		Rect mRect = new Rect(0f, 0f, 1f, 1f);
		bool mHasProjectionMatrix;
		Matrix4x4 mProjectionMatrix;
		List<KeyValuePair<CameraEvent, CommandBuffer>> mCommandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

		public Camera()
		{
			sCameras.Add(this);
		}

		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public bool allowHDR { get; set; }
		public bool allowMSAA { get; set; }

		// The camera being drawn just now; nothing is ever drawn.
		public static Camera current { get { return null; } }

		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras)
				{
					if (c.gameObject.CompareTag("MainCamera"))
						return c;
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				sCameras.RemoveAll(c => c == null);
				List<Camera> result = new List<Camera>();
				foreach (Camera c in sCameras)
				{
					if (c.isActiveAndEnabled)
						result.Add(c);
				}
				result.Sort((a, b) => a.depth.CompareTo(b.depth));
				return result.ToArray();
			}
		}

		public Rect rect
		{
			get { return mRect; }
			set
			{
				float xMin = Mathf.Clamp01(value.xMin), yMin = Mathf.Clamp01(value.yMin);
				float xMax = Mathf.Clamp01(value.xMax), yMax = Mathf.Clamp01(value.yMax);
				mRect = new Rect(xMin, yMin, Mathf.Max(0f, xMax - xMin), Mathf.Max(0f, yMax - yMin));
			}
		}

		int targetWidth { get { return Screen.width; } }
		int targetHeight { get { return Screen.height; } }

		public Rect pixelRect
		{
			get { return new Rect(mRect.x * targetWidth, mRect.y * targetHeight, mRect.width * targetWidth, mRect.height * targetHeight); }
			set { rect = new Rect(value.x / targetWidth, value.y / targetHeight, value.width / targetWidth, value.height / targetHeight); }
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (mHasProjectionMatrix)
					return mProjectionMatrix;
				// The engine's standard projection (OpenGL convention).
				Matrix4x4 m = new Matrix4x4();
				float n = nearClipPlane, f = farClipPlane;
				if (orthographic)
				{
					m.m00 = 1f / (orthographicSize * aspect);
					m.m11 = 1f / orthographicSize;
					m.m22 = -2f / (f - n);
					m.m23 = -(f + n) / (f - n);
					m.m33 = 1f;
				}
				else
				{
					float cot = 1f / Mathf.Tan(cFieldOfView * 0.5f * Mathf.Deg2Rad);
					m.m00 = cot / aspect;
					m.m11 = cot;
					m.m22 = -(f + n) / (f - n);
					m.m23 = -2f * f * n / (f - n);
					m.m32 = -1f;
				}
				return m;
			}
			set
			{
				mProjectionMatrix = value;
				mHasProjectionMatrix = true;
			}
		}

		public void ResetProjectionMatrix()
		{
			mHasProjectionMatrix = false;
		}

		public void Render()
		{
		}

		/// <summary>
		/// Buffers are only kept in this list and are never executed. The engine runs each one at
		/// its camera event while rendering.
		/// </summary>
		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			mCommandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
		}

		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			mCommandBuffers.Remove(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
		}

		// Half the size of the view at the given distance in front of the camera.
		Vector2 HalfExtents(float distance)
		{
			float halfHeight = orthographic ? orthographicSize : distance * Mathf.Tan(cFieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		/// <summary>
		/// The conversions are built from the transform, the aspect and either this fixed field of
		/// view or orthographicSize, never from projectionMatrix. A matrix set through that
		/// property leaves them unchanged, whereas the engine's conversions use the camera's
		/// projection.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents(local.z);
			float x = half.x != 0f ? local.x / half.x : 0f;
			float y = half.y != 0f ? local.y / half.y : 0f;
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewportPoint(position);
			if (orthographic)
			{
				viewport.z = nearClipPlane;
				return new Ray(ViewportToWorldPoint(viewport), transform.forward);
			}
			// For a perspective camera the ray starts at the camera's position. The engine starts
			// it on the near clip plane.
			viewport.z = 1f;
			return new Ray(transform.position, ViewportToWorldPoint(viewport) - transform.position);
		}
	}
}
