/*
 * Shows one world-map location as a selectable button with a title, an image and quest markers,
 * and turns a press into travel. SetProto fills the title and image from a location prototype and
 * hooks up the release handler. The first HandleUpdate lays out the children, and SetSelected
 * swaps images and shows the title only while the item is selected. A press resolves the
 * destination through the prototype; it closes the map if that is the current world and otherwise
 * calls the travel callback.
 */
using System;
using ValvaVia;
using UnityEngine;

public class FWorldMapItem : FUIButtonSelection
{
	public FProtoWorldMapLocation ProtoMapLocation { get; protected set; }

	public bool IsCurrentLocation { get; protected set; }

	protected FLabel Title { get; set; }

	protected bool NeedsFullUpdate { get; set; } = true;

	/// <summary>
	/// isFlipped moves the prompt glyph to the right with a +64 x offset instead of the left with
	/// -64. Both quest indicators are parented here, so both show until EnableQuestMarker or
	/// DisableQuestMarker runs.
	/// </summary>
	public FWorldMapItem(string name, bool isCurrentLocation, Action<FWorldMapItem, string, bool, FPlayerStartParams> travelAction, Action closeWorldMap, bool isFlipped) : base(name, 12)
	{
		this.mTravelAction = travelAction;
		this.mCloseWorldMap = closeWorldMap;
		this.IsCurrentLocation = isCurrentLocation;
		this.mQuestIndicator = new FSprite(base.Name + ".QuestIndicator", "QuestIndicator.png");
		this.mQuestIndicator.SetParent(this.mScalableContents);
		this.mSideQuestIndicator = new FSprite(base.Name + ".SideQuestIndicator", "SideQuestIndicator.png");
		this.mSideQuestIndicator.SetParent(this.mScalableContents);
		this.Title = new FLabel("DefaultStyle", "", 28f, false, true, false);
		this.Title.SetParent(this.mScalableContents);
		this.Title.JustificationY = FNode.Sides.Middle;
		if (isFlipped)
		{
			this.PromptGlyphOffset = new Vector2(64f, 0f);
			this.PromptGlyphDock = FNode.InnerDock.MiddleRight;
			return;
		}
		this.PromptGlyphOffset = new Vector2(-64f, 0f);
		this.PromptGlyphDock = FNode.InnerDock.MiddleLeft;
	}

	public void Layout()
	{
		this.Title.DockOutside(this.mScalableContents, FNode.OuterDock.BottomMiddle, new Vector2(256f, 64f), 0f, 50f);
		this.mQuestIndicator.DockInside(this.mScalableContents, FNode.InnerDock.MiddleRight, 128f, 128f, 32f, 0f);
		this.mSideQuestIndicator.DockInside(this.mScalableContents, FNode.InnerDock.MiddleRight, 128f, 128f, 32f, 0f);
	}

	/// <summary>
	/// A null proto is stored and nothing else changes. The title and indicators are moved to the
	/// top so they draw over the new foreground image.
	/// </summary>
	public void SetProto(FProtoWorldMapLocation proto)
	{
		this.ProtoMapLocation = proto;
		if (proto == null)
		{
			return;
		}
		this.Title.Text = FLoc.GetString(proto.Name + ".Title", false);
		string imageName = this.GetImageName(false);
		base.SetForeground(imageName, true);
		base.AddHandleRelease(new Action<FUIButton>(this.HandlePressButton));
		this.Title.MoveToTop();
		this.mQuestIndicator.MoveToTop();
		this.mSideQuestIndicator.MoveToTop();
		this.MarkDirtyRecursive();
	}

	/// <summary>
	/// Appends .png if missing and inserts the suffix before the extension: "Harbor" becomes
	/// "Harbor.png" and then "Harbor_selected.png" or "Harbor_unselected.png". Returns empty when
	/// there is no proto or no image name.
	/// </summary>
	public string GetImageName(bool selected)
	{
		if (this.ProtoMapLocation == null)
		{
			return string.Empty;
		}
		string text = this.ProtoMapLocation.ImageName;
		if (string.IsNullOrEmpty(text))
		{
			return string.Empty;
		}
		if (!text.EndsWith(".png"))
		{
			text += ".png";
		}
		int num = text.Length - 4;
		if (selected)
		{
			text = text.Insert(num, "_selected");
		}
		else
		{
			text = text.Insert(num, "_unselected");
		}
		return text;
	}

	/// <summary>
	/// Layout runs on the first update after construction and again only if NeedsFullUpdate is set
	/// back to true.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (this.NeedsFullUpdate)
		{
			this.Layout();
			this.NeedsFullUpdate = false;
		}
	}

	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
	}

	public override void SetSelected(bool selected)
	{
		base.SetSelected(selected);
		string imageName = this.GetImageName(selected);
		base.SetForeground(imageName, true);
		if (selected)
		{
			this.Title.Visible = true;
			return;
		}
		this.Title.Visible = false;
	}

	/// <summary>
	/// Errand quests get the side-quest indicator and other quests the main one; after this call
	/// only one of the two is parented.
	/// </summary>
	public void EnableQuestMarker(bool isErrandQuest)
	{
		if (isErrandQuest)
		{
			this.mQuestIndicator.Unparent();
			this.mSideQuestIndicator.SetParent(this.mScalableContents);
			return;
		}
		this.mQuestIndicator.SetParent(this.mScalableContents);
		this.mSideQuestIndicator.Unparent();
	}

	public void DisableQuestMarker()
	{
		this.mQuestIndicator.Unparent();
		this.mSideQuestIndicator.Unparent();
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
	}

	protected void HandlePressButton(FUIButton button)
	{
		this.HandlePress();
	}

	/// <summary>
	/// Ignores presses unless the world map is in its Selection state. The destination from
	/// GetWorldMapInfo is split on '.', so "Harbor.NorthGate" gives world Harbor and entry point
	/// NorthGate. If the current world is already Harbor, the map just closes. Otherwise travel
	/// starts with that entry point, the spawn zone if one is given, and WorldMap as the origin.
	/// </summary>
	protected void HandlePress()
	{
		if (this.ProtoMapLocation == null)
		{
			return;
		}
		FPageWorldMap fpageWorldMap = FApp.HUD?.PageWorldMap;
		if (fpageWorldMap == null)
		{
			return;
		}
		if (fpageWorldMap.State != FPageWorldMap.eState.Selection)
		{
			return;
		}
		FContext fcontext = null;
		// Without a loaded world, a new empty context is used so the location can still be
		// resolved.
		if (FApp.World == null)
		{
			fcontext = new FContext();
		}
		else
		{
			fcontext = FApp.World.CreateContext();
		}
		if (fcontext == null)
		{
			return;
		}
		string text = string.Empty;
		string spawnZone = string.Empty;
		string text2 = string.Empty;
		Vector2 vector = Vector2.one;
		if (!this.ProtoMapLocation.GetWorldMapInfo(fcontext, out text, out spawnZone, out text2, out vector))
		{
			return;
		}
		string[] array = text.Split(new char[]
		{
			'.'
		});
		if (array.Length < 1)
		{
			return;
		}
		if (FApp.World != null && FApp.World.WorldName == array[0])
		{
			Action closeWorldMap = this.mCloseWorldMap;
			if (closeWorldMap == null)
			{
				return;
			}
			closeWorldMap();
			return;
		}
		else
		{
			FPlayerStartParams fplayerStartParams = new FPlayerStartParams();
			if (array.Length > 1)
			{
				fplayerStartParams.EntryPoint = array[1];
			}
			if (!string.IsNullOrEmpty(spawnZone))
			{
				fplayerStartParams.SpawnZone = spawnZone;
			}
			fplayerStartParams.Origin = LevelStartOrigin.WorldMap;
			string text5 = array[0];
			Action<FWorldMapItem, string, bool, FPlayerStartParams> travelAction = this.mTravelAction;
			if (travelAction == null)
			{
				return;
			}
			travelAction(this, text5, false, fplayerStartParams);
			return;
		}
	}

	protected FSprite mQuestIndicator;

	protected FSprite mSideQuestIndicator;

	protected Action mCloseWorldMap;

	protected Action<FWorldMapItem, string, bool, FPlayerStartParams> mTravelAction;
}
