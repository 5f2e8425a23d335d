using UnityEngine;

//! Flying body parts for meaty or noisy deaths, and other gore events.
public class FIsoGib : MonoBehaviour
{
	public float StartSimY;

	public float GravityScale = 1.0f;

	[Range(0, 1)]
	public float Bounciness = 0.6f;

	public float DepthSortYOffset;
	public bool DisableSortOffsetAfterHittingGround;
	public bool CollideWithFloor = true;
	public bool CollideWithObjects;

	protected Vector3 mSimPosition;
	protected Vector3 mVelocity;

	public Vector3 SimPosition { get { return mSimPosition; } }
	public Vector3 Velocity { get { return mVelocity; } }

	public GameObject Shadow;
	public float ShadowMaxHeight = 0.5f;
	public float ShadowMaxHeightAlpha = 0.1f;
	public float ShadowMaxHeightScale = 1.25f;
	protected SpriteRenderer mShadowSpriteRenderer;
	protected SpriteRenderer[] SpriteRenderers;
	protected bool mUnderFloor = false;
	protected Vector3 mShadowStartOffset;
	protected Vector3 mShadowStartScale;

	protected Color mLightingColor = Color.white;
	protected bool mHasHitGround = false;

	public void Start()
	{
		// The visual start position is converted to simulation space using the configured starting
		// height.
		mSimPosition = FWorld.VisToSim(transform.position, StartSimY);
		SpriteRenderers = GetComponentsInChildren<SpriteRenderer>();

		if (Shadow != null)
		{
			mShadowStartOffset = Shadow.transform.localPosition;
			mShadowStartScale = Shadow.transform.localScale;
			mShadowSpriteRenderer = Shadow.GetComponent<SpriteRenderer>();
		}

	}

	public void SetVelocity(Vector3 newVelocity)
	{
		mVelocity = newVelocity;
	}

	public void FixedUpdate()
	{
		float deltaTime = Time.fixedDeltaTime;
		FWorld world = FApp.World;
		if (world != null)
		{
			if (world.Paused)
			{
				return;
			}
			// Time is scaled by game speed, and nothing advances while paused.
			deltaTime *= FApp.World.GameSpeed;
		}
		Vector3 originalPosition = mSimPosition;

		Vector3 gravity = GravityScale * Physics.gravity;

		mVelocity += gravity * deltaTime;
		mSimPosition += mVelocity * deltaTime;

		if (CollideWithFloor && !mUnderFloor)
		{
			if (mSimPosition.y < 0)
			{
				// Without a floor tile here, the gib keeps falling and is drawn behind the floor
				// instead of bouncing.
				bool didCollide = true;
				// Off-floor tiles turn the gib into a falling-behind-floor gib for good; the floor
				// check is never made again.
				if (world != null && !world.IsTileFloorForGib(mSimPosition))
				{
					didCollide = false;
					mUnderFloor = true;
					if (Shadow != null)
					{
						Shadow.SetActive(false);
					}
					if (SpriteRenderers != null)
					{
						for (int i = 0; i < SpriteRenderers.Length; i++)
						{
							SpriteRenderers[i].sortingLayerName = "BehindFloor";
						}
					}
				}

				if(didCollide)
				{
					mSimPosition.y = 0;
					// Reflecting off the floor and scaling by Bounciness, e.g. 0.6, keeps 60% of
					// the speed on each bounce.
					mVelocity = Bounciness * Vector3.Reflect(mVelocity, Vector3.up);
					mHasHitGround = true;
				}
			}
		}

		if (CollideWithObjects && world != null)
		{
			if(world.IsPassableToGib(SimPosition) == false)
			{
				//Check if we are collding with something, if so, then bounce off it
				if(world.IsPassableToGib(originalPosition) == true)
				{
					//Moving into a non-passable spot. Bounce off it.
					Vector3 planeNormal = new Vector3(mVelocity.x, 0, mVelocity.z);
					planeNormal.Normalize();
					mVelocity = Bounciness * Vector3.Reflect(mVelocity, planeNormal);
				}
			}
		}
	}

	public void Update()
	{
		transform.position = FWorld.SimToVis(SimPosition);
		if(SpriteRenderers != null)
		{
			Vector3 visPosition = transform.position;
			if (mHasHitGround == false || DisableSortOffsetAfterHittingGround == false)
			{
				//Have sorting offset - bird droppinsg get offset so we get proper order from being above bodies.
				visPosition.y += DepthSortYOffset;
			}
			int sortOrder = FWorld.SortingOrderForPos(visPosition);

			for (int i = 0; i < SpriteRenderers.Length; i++)
			{
				SpriteRenderers[i].sortingOrder = sortOrder;
			}
		}

		if (Shadow != null && !mUnderFloor)
		{
			Vector3 shadowSimPosition = SimPosition;
			shadowSimPosition.y = 0;
			Shadow.transform.position = FWorld.SimToVis(shadowSimPosition) + mShadowStartOffset;
			if (ShadowMaxHeight > 0.0f)
			{
				// relHeight is clamped by Lerp: at or above ShadowMaxHeight the shadow is at its
				// faintest and largest.
				float relHeight = SimPosition.y / ShadowMaxHeight;
				//Alpha
				float newAlpha = Mathf.Lerp(1.0f, ShadowMaxHeightAlpha, relHeight);
				if(mShadowSpriteRenderer != null)
				{
					Color origColor = mShadowSpriteRenderer.color;
					origColor.a = newAlpha;
					mShadowSpriteRenderer.color = origColor;
				}

				//Scale
				float newScale = Mathf.Lerp(1.0f, ShadowMaxHeightScale, relHeight);
				Shadow.transform.localScale = mShadowStartScale * newScale;
			}
		}
		UpdateRoomColoring();
	}

	public void UpdateRoomColoring(bool force = false)
	{
		if (FApp.World == null)
		{
			return;
		}

		// What is the actual tile we are on?
		FTile actualTile = FApp.World.GetTile(SimPosition);

		if (actualTile == null)
		{
			// Bail out if we have no current tile to inspect.
			return;
		}

		bool isHidden = false;
		Color lightState;

		// Is the tile hidden?
		if (actualTile.LightingState(out lightState) == FRoom.LightingState.Hidden)
		{
			isHidden = true;
		}

		if (!force)
		{
			// Recolouring is skipped when the light colour has not changed, unless forced.
			if (mLightingColor == lightState)
			{
				return;
			}
		}
		mLightingColor = lightState;

		// Renderers are hidden on tiles whose light state is Hidden.
		for (int i = 0; i < SpriteRenderers.Length; i++)
		{
			SpriteRenderers[i].color = mLightingColor;
			SpriteRenderers[i].enabled = !isHidden;
		}
	}
}
