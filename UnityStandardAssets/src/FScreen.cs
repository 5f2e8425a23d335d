/*
 * Tracks the device screen's pixel size and orientation and picks a resolution level from the
 * short side. From these it derives the scaled Width and Height, the display scale and the
 * resource scale, which it writes to Futile's static fields. The constructor and each dimension
 * update run the same chain: pixel sizes first, because the resolution level reads the short
 * length, then the level, then the display scale, which needs both. Update is polled to detect
 * orientation and size changes and fire the events. mDidJustResize makes the frame after a switch
 * only record the new size, so resize is not signalled twice.
 */
using System;
using UnityEngine;

public class FScreen
{
	/// <summary>
	/// IsWidescreen is true when the long-to-short side ratio is at or above this value. 1920x1080
	/// gives 1.78 and counts; 1024x768 gives 1.33 and does not.
	/// </summary>
	private static float cWidescreenRatio = 1.7f;

	public float Width;

	public float Height;

	public float HalfWidth;

	public float HalfHeight;

	public float PixelWidth;

	public float PixelHeight;

	public float HalfPixelWidth;

	public float HalfPixelHeight;

	private float mOriginX;

	private float mOriginY;

	private ScreenOrientation mCurrentOrientation;

	private ScreenOrientation mLastSeenOrientation;

	private float mScreenLongLength;

	private float mScreenShortLength;

	private bool mDidJustResize;

	private float mOldWidth;

	private float mOldHeight;

	private FResolutionLevel mResLevel;

	private FutileParams mFutileParams;

	protected Rect mSafeArea;

	protected event Action mSignalOrientationChange;

	protected event Action mSignalResize;

	public float OriginX
	{
		get
		{
			return mOriginX;
		}
		set
		{
			// Moving the origin repositions the camera only when the value actually changes.
			if (mOriginX != value)
			{
				mOriginX = value;
				Futile.Instance.UpdateCameraPosition();
			}
		}
	}

	public float OriginY
	{
		get
		{
			return mOriginY;
		}
		set
		{
			if (mOriginY != value)
			{
				mOriginY = value;
				Futile.Instance.UpdateCameraPosition();
			}
		}
	}

	public ScreenOrientation CurrentOrientation => mCurrentOrientation;

	public bool IsLandscape
	{
		get
		{
			if (mCurrentOrientation != ScreenOrientation.LandscapeLeft)
			{
				return mCurrentOrientation == ScreenOrientation.LandscapeRight;
			}
			return true;
		}
	}

	public bool IsPortrait => !IsLandscape;

	public bool IsWidescreen
	{
		get
		{
			if (!(mScreenShortLength > 0f))
			{
				return false;
			}
			return mScreenLongLength / mScreenShortLength >= cWidescreenRatio;
		}
	}

	public int IntWidth => Mathf.FloorToInt(Width);

	public int IntHeight => Mathf.FloorToInt(Height);

	public Vector2 Size => new Vector2(Width, Height);

	public float WidescreenRatio
	{
		get
		{
			if (!(mScreenShortLength > 0f))
			{
				return -1f;
			}
			return mScreenLongLength / mScreenShortLength;
		}
	}

	public Rect SafeArea => mSafeArea;

	/// <summary>
	/// Face-up, face-down and unknown readings fall through to the resolution guess. A
	/// taller-than-wide screen counts as portrait and any other shape, square included, as
	/// landscape. The upside-down or right variant is kept only if Screen.orientation already
	/// reports it. Without guessing the method returns AutoRotation, which IsOrientationSupported
	/// rejects.
	/// </summary>
	public ScreenOrientation GetScreenOrientationFromDevice(bool guessFromResolution)
	{
		if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
		{
			return ScreenOrientation.LandscapeLeft;
		}
		if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
		{
			return ScreenOrientation.LandscapeRight;
		}
		if (Input.deviceOrientation == DeviceOrientation.Portrait)
		{
			return ScreenOrientation.Portrait;
		}
		if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
		{
			return ScreenOrientation.PortraitUpsideDown;
		}
		if (guessFromResolution)
		{
			if (Screen.height > Screen.width)
			{
				if (Screen.orientation != ScreenOrientation.PortraitUpsideDown)
				{
					return ScreenOrientation.Portrait;
				}
				return ScreenOrientation.PortraitUpsideDown;
			}
			if (Screen.orientation != ScreenOrientation.LandscapeRight)
			{
				return ScreenOrientation.LandscapeLeft;
			}
			return ScreenOrientation.LandscapeRight;
		}
		return ScreenOrientation.AutoRotation;
	}

	/// <summary>
	/// The orientation is set before CalculatePixelSizes because IsPortrait decides which side
	/// becomes PixelWidth.
	/// </summary>
	public FScreen(FutileParams futileParams)
	{
		mFutileParams = futileParams;
		ScreenOrientation orientationFromDevice = GetScreenOrientationFromDevice(guessFromResolution: true);
		if (!IsOrientationSupported(orientationFromDevice))
		{
			orientationFromDevice = mFutileParams.DefaultSupportedOrientation;
		}
		mCurrentOrientation = orientationFromDevice;
		mLastSeenOrientation = orientationFromDevice;
		CalculatePixelSizes();
		CalculateResolutionLevel();
		CalculateDisplayScale();
		mOriginX = mFutileParams.Origin.x;
		mOriginY = mFutileParams.Origin.y;
		mDidJustResize = true;
	}

	public void Update()
	{
		ScreenOrientation screenOrientationFromDevice = GetScreenOrientationFromDevice(guessFromResolution: true);
		// SwitchOrientation changes nothing for an unsupported orientation, so
		// mLastSeenOrientation stays as it was and this check repeats on each call.
		if (mLastSeenOrientation != screenOrientationFromDevice)
		{
			SwitchOrientation(screenOrientationFromDevice);
		}
		if (mDidJustResize)
		{
			mDidJustResize = false;
			mOldWidth = Screen.width;
			mOldHeight = Screen.height;
		}
		else if (mOldWidth != (float)Screen.width || mOldHeight != (float)Screen.height)
		{
			mOldWidth = Screen.width;
			mOldHeight = Screen.height;
			UpdateScreenDimensions();
			if (this.mSignalResize != null)
			{
				this.mSignalResize();
			}
		}
	}

	private bool IsOrientationSupported(ScreenOrientation orientation)
	{
		return orientation switch
		{
			ScreenOrientation.LandscapeLeft => mFutileParams.SupportsLandscapeLeft, 
			ScreenOrientation.LandscapeRight => mFutileParams.SupportsLandscapeRight, 
			ScreenOrientation.Portrait => mFutileParams.SupportsPortrait, 
			ScreenOrientation.PortraitUpsideDown => mFutileParams.SupportsPortraitUpsideDown, 
			_ => false, 
		};
	}

	public void SwitchOrientation(ScreenOrientation newOrientation)
	{
		if (IsOrientationSupported(newOrientation))
		{
			mLastSeenOrientation = newOrientation;
			mCurrentOrientation = newOrientation;
			UpdateScreenDimensions();
			if (this.mSignalOrientationChange != null)
			{
				this.mSignalOrientationChange();
			}
			if (this.mSignalResize != null)
			{
				this.mSignalResize();
			}
			mDidJustResize = true;
		}
	}

	private void UpdateScreenDimensions()
	{
		CalculatePixelSizes();
		CalculateResolutionLevel();
		CalculateDisplayScale();
		Futile.Instance.UpdateCameraPosition();
	}

	protected void CalculatePixelSizes()
	{
		mScreenLongLength = Math.Max(Screen.height, Screen.width);
		mScreenShortLength = Math.Min(Screen.height, Screen.width);
		PixelWidth = ((!IsPortrait) ? mScreenLongLength : mScreenShortLength);
		PixelHeight = ((!IsPortrait) ? mScreenShortLength : mScreenLongLength);
		HalfPixelWidth = PixelWidth / 2f;
		HalfPixelHeight = PixelHeight / 2f;
	}

	protected void CalculateDisplayScale()
	{
		float num = 1f;
		// Fits a 16:9 area to the level's MaxLength. 1024x768 is narrower than 16:9, so num =
		// 1024/1.778/MaxLength = 576/MaxLength. 1920x1080 is not narrower, so num =
		// 1080/MaxLength.
		if (mFutileParams.ShouldLerpToNearestResolutionLevel)
		{
			float num2 = 16f / 9f;
			num = ((!(PixelWidth / PixelHeight < num2)) ? (PixelHeight / mResLevel.MaxLength) : (PixelWidth / num2 / mResLevel.MaxLength));
		}
		Futile.DisplayScale = mResLevel.DisplayScale * num;
		Futile.DisplayScaleInverse = 1f / Futile.DisplayScale;
		// Pixel sizes are divided by the display scale, so Width and Height are in scaled units
		// rather than pixels.
		Width = PixelWidth * Futile.DisplayScaleInverse;
		Height = PixelHeight * Futile.DisplayScaleInverse;
		HalfWidth = Width / 2f;
		HalfHeight = Height / 2f;
		mSafeArea = Screen.safeArea.CloneAndMultiply(Futile.DisplayScaleInverse);
	}

	protected void CalculateResolutionLevel()
	{
		mResLevel = mFutileParams.GetResolutionLevel(mScreenShortLength);
		Futile.ResourceSuffix = mResLevel.ResourceSuffix;
		Futile.ResourceScale = mResLevel.ResourceScale;
		Futile.ResourceScaleInverse = 1f / Futile.ResourceScale;
	}

	/// <summary>
	/// Removing before adding means that registering the same delegate twice still leaves a single
	/// subscription.
	/// </summary>
	public void AddSignalOrientationChange(Action d)
	{
		this.mSignalOrientationChange -= d;
		this.mSignalOrientationChange += d;
	}

	public void RemoveSignalOrientationChange(Action d)
	{
		this.mSignalOrientationChange -= d;
	}

	public void AddSignalResize(Action d)
	{
		this.mSignalResize -= d;
		this.mSignalResize += d;
	}

	public void RemoveSignalResize(Action d)
	{
		this.mSignalResize -= d;
	}

	/// <summary>
	/// Fires the resize event without recomputing any dimensions.
	/// </summary>
	public void ForceResize()
	{
		if (this.mSignalResize != null)
		{
			this.mSignalResize();
		}
	}

	/// <summary>
	/// errorFactor widens the bounds on each side by a fraction of the size. Width 1000 with factor
	/// 0.1 accepts x from -100 to 1100.
	/// </summary>
	public bool WithinScreen(float x, float y, float errorFactor)
	{
		float num = Width * errorFactor;
		if (x < 0f - num || x > Width + num)
		{
			return false;
		}
		float num2 = Height * errorFactor;
		if (y < 0f - num2 || y > Height + num2)
		{
			return false;
		}
		return true;
	}
}
