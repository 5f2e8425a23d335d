/*
 * Builds and shows a hover tooltip for a UI collider. FUITooltip turns strings into styled lines,
 * choosing font, size and color by style and line index. ShowTooltip creates an FUITooltipNode on
 * first use, calls Show to lay out one label per line and size the box, then docks the node
 * outside the collider with an offset chosen by dock side. HideTooltip unparents the node and
 * keeps it for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OuterDock = FNode.OuterDock;
using HorizSide = FNode.HorizSide;

public class FUITooltip
{
	public class FUITooltipLine
	{
		private string mText;

		private bool mUsesMarkup;

		private bool mWrap;

		private string mFontName;

		private float mPointSize;

		private Color mTextColor;

		private HorizSide mJustifyX;

		public string Text
		{
			get
			{
				return this.mText;
			}
		}

		public bool UsesMarkup
		{
			get
			{
				return this.mUsesMarkup;
			}
		}

		public bool Wrap
		{
			get
			{
				return this.mWrap;
			}
		}

		public string FontName
		{
			get
			{
				return this.mFontName;
			}
		}

		public float PointSize
		{
			get
			{
				return this.mPointSize;
			}
		}

		public Color TextColor
		{
			get
			{
				return this.mTextColor;
			}
		}

		public HorizSide JustifyX
		{
			get
			{
				return this.mJustifyX;
			}
		}

		public FUITooltipLine(string text, bool usesMarkup, bool wrap, string fontName, float pointSize, Color textColor, HorizSide justifyX)
		{
			// Null text is stored as empty, so labels always get a string.
			this.mText = ((text == null) ? string.Empty : text);
			this.mUsesMarkup = usesMarkup;
			this.mWrap = wrap;
			this.mFontName = fontName;
			this.mPointSize = pointSize;
			this.mTextColor = textColor;
			this.mJustifyX = justifyX;
		}
	}

	public class FUITooltipNode : FNode
	{
		private Vector2 mTooltipSize;

		private FNode mTextNode;

		private FSlicedSprite mBackground;

		private FSlicedSprite mBorder;

		private Vector2 mMargin;

		/// <summary>
		/// Guards Show and Hide so that repeated calls do nothing.
		/// </summary>
		protected bool mIsShowing;

		public Vector2 TooltipSize
		{
			get
			{
				return this.mTooltipSize;
			}
		}

		public bool IsShowing
		{
			get
			{
				return this.mIsShowing;
			}
		}

		public FUITooltipNode(string name) : base(name)
		{
			this.mTextNode = new FNode(this.Name + ".TextNode");
			this.mTextNode.SetParent(this);
			this.mMargin = Vector2.zero;
			this.mDeferRedraw = true;
			this.mUseConcatenatedColor = false;
		}

		/// <summary>
		/// The border is parented to the background so it moves with it; an empty border name means
		/// no border.
		/// </summary>
		public FUITooltipNode(string name, string background, string border, Vector2 margin) : base(name)
		{
			this.mBackground = new FSlicedSprite(background, -1f);
			this.mBackground.SetParent(this);
			if (!string.IsNullOrEmpty(border))
			{
				this.mBorder = new FSlicedSprite(border, -1f);
				this.mBorder.SetParent(this.mBackground);
			}
			this.mTextNode = new FNode(this.Name + ".TextNode");
			this.mTextNode.SetParent(this);
			this.mMargin = margin;
			this.mDeferRedraw = true;
			this.mUseConcatenatedColor = false;
		}

		public void Show(FNode parent, float textWidth, List<FUITooltip.FUITooltipLine> textLines)
		{
			// While showing, a second Show does nothing, so new lines appear only after Hide.
			if (this.mIsShowing)
			{
				return;
			}
			this.mIsShowing = true;
			this.StopAllActions(false);
			this.Alpha = 1f;
			this.SetParent(parent);
			// A first layout with a placeholder height of 100 gives the text node its width before
			// the real height is known.
			this.DockInside(this.Parent, InnerDock.Center, textWidth, 100f, 0f, 0f);

			this.mTextNode.DockInside(this, InnerDock.Center, textWidth, 100f, 0f, 0f);
			
			// Removes labels left from a previous Show before the new ones are built.
			this.mTextNode.RemoveChildren();
			if (this.mBackground != null)
			{
				this.mBackground.SetParent(this);

				this.mBackground.DockInside(this, InnerDock.Center, this.TooltipSize, 0f, 0f);
			}
			if (this.mBorder != null && this.mBackground != null)
			{
				this.mBorder.SetParent(this.mBackground);
				this.mBorder.DockInside(this.mBackground, InnerDock.Center, this.TooltipSize, 0f, 0f);
			}
			textWidth = Mathf.Max(textWidth, 0f);
			// num starts at the top margin and grows by each label's height.
			float num = this.mMargin.y;
			if (textLines != null)
			{
				for (int i = 0; i < textLines.Count; i++)
				{
					FLabel fLabel = new FLabel(textLines[i].FontName, textLines[i].Text, textLines[i].PointSize, false, textLines[i].UsesMarkup, false);
					fLabel.SetParent(this.mTextNode);
					fLabel.Color = textLines[i].TextColor;
					fLabel.Wrap = textLines[i].Wrap;
					fLabel.Justify(base.GetSideFromHorizSide(textLines[i].JustifyX), FNode.Sides.CenterY);
					
					// Each label is docked twice: first with placeholder height 100 so it wraps at
					// textWidth and reports TextHeight, then with that height and shifted down by
					// num. Example: margin.y 8 with heights 40 and 24 places labels at -8 and -48,
					// for a total height of 8+40+24+8=80.
					fLabel.DockInside(this.mTextNode, InnerDock.Top, textWidth, 100f, 0f, 0f);
					fLabel.DockInside(this.mTextNode, InnerDock.Top, textWidth, fLabel.TextHeight, 0f, -num);
					num += fLabel.TextHeight;
				}
			}
			num += this.mMargin.y;
			// The width adds left and right margins; the height already includes both vertical
			// margins.
			this.mTooltipSize = new Vector2(textWidth + 2f * this.mMargin.x, num);
			// Docks again with the final size, which the background and border then match.
			this.DockInside(this.Parent, InnerDock.Center, this.TooltipSize, 0f, 0f);

			this.mTextNode.DockInside(this, InnerDock.Center, this.TooltipSize, 0f, 0f);

			if (this.mBackground != null)
			{
				this.mBackground.DockInside(this, InnerDock.Center, this.TooltipSize, 0f, 0f);
			}
			if (this.mBorder != null && this.mBackground != null)
			{
				this.mBorder.DockInside(this.mBackground, InnerDock.Center, this.TooltipSize, 0f, 0f);
			}
			base.MarkDirtyRecursive();
		}

		public void Hide()
		{
			if (!this.mIsShowing)
			{
				return;
			}
			this.mIsShowing = false;
			base.Unparent();
		}
	}

	public enum TooltipStyle
	{
		TitleAndBody,
		BodyOnly,
		TitleOnly,
		/// <summary>
		/// These names are aliases of BodyOnly, so they act the same in every style check.
		/// </summary>
		Dark = BodyOnly,
		TooltipOnly = BodyOnly,
		SimpleWindow = BodyOnly,
		Panel = BodyOnly,
		Floating = BodyOnly
	}

	public const float cTooltipPressDuration = 0.5f;

	/// <summary>
	/// Hover threshold in seconds, checked by ShouldShowTooltip.
	/// </summary>
	public const float cTooltipHoverDuration = 0.15f;

	protected FUICollider mParent;

	protected FUITooltip.TooltipStyle mStyle;
	
	protected FUITooltip.FUITooltipNode mNode;

	protected List<FUITooltip.FUITooltipLine> mLines = new List<FUITooltip.FUITooltipLine>();

	protected OuterDock mDock = OuterDock.Top;

	/// <summary>
	/// Passed to Show as the text wrap width.
	/// </summary>
	protected float mWidth = 600f;

	protected float mScaleX = 1f;

	public Vector2 Offset
	{
		get;
		set;
	} = new Vector2(8f, 8f);
	public FUITooltip(FUICollider parent, FUITooltip.TooltipStyle style, OuterDock dock, HorizSide justifySideX, params string[] lines)
	{
		this.mParent = parent;
		this.mStyle = style;
		this.mDock = dock;
		this.SetTooltipLines(justifySideX, lines);
	}

	private Color GetLineColor(FUITooltip.TooltipStyle style, int lineNumber)
	{
		if (style == FUITooltip.TooltipStyle.TitleOnly)
		{
			return FColorNames.Get("UI.Detail");
		}
		// lineNumber counts only non-empty lines, and in TitleAndBody the first one gets the title
		// color.
		if (style == FUITooltip.TooltipStyle.TitleAndBody && lineNumber <= 0)
		{
			return FColorNames.Get("UI.Title");
		}
		return FColorNames.Get("UI.Detail");
	}

	private float GetPointSize(FUITooltip.TooltipStyle style, int lineNumber)
	{
		if (style == FUITooltip.TooltipStyle.TitleOnly)
		{
			return 36f;
		}
		if (style == FUITooltip.TooltipStyle.TitleAndBody && lineNumber <= 0)
		{
			return 36f;
		}
		return 20f;
	}

	private string GetFont(FUITooltip.TooltipStyle style, int lineNumber)
	{
		// The font depends only on mStyle: TitleOnly uses the stroked style, and every other style
		// uses the default.
		if (this.mStyle == FUITooltip.TooltipStyle.TitleOnly)
		{
			return "DefaultStyleStroke";
		}
		return "DefaultStyle";
	}

	public bool ShouldShowTooltip(float hoverDuration)
	{
		return hoverDuration >= 0.15f;
	}

	public void SetTooltipLines(HorizSide justifySideX, params string[] lines)
	{
		if (this.mLines.Count > 0)
		{
			this.mLines.Clear();
		}

		for (int i = 0; i < lines.Length; i++)
		{
			string text = lines[i];
			// Null and empty strings are skipped and do not count toward the line index; for
			// example, ("", "Sword", "Deals damage") makes "Sword" the title.
			if (!string.IsNullOrEmpty(text))
			{
				Color lineColor = this.GetLineColor(this.mStyle, this.mLines.Count);
				float pointSize = this.GetPointSize(this.mStyle, this.mLines.Count);
				string fontName = this.GetFont(this.mStyle, this.mLines.Count);
				// Every line has markup and wrapping turned on.
				FUITooltip.FUITooltipLine item = new FUITooltip.FUITooltipLine(text, true, true, fontName, pointSize, lineColor, justifySideX);
				this.mLines.Add(item);
			}
		}
		if (this.mNode != null)
		{
			// Only marks the node dirty; labels are rebuilt on the next Show.
			this.mNode.MarkDirtyRecursive();
		}
	}

	public void ShowTooltip(FUICollider parent)
	{

		if (parent == null)
		{
			return;
		}

		if (this.mNode == null)
		{
			// This constructor adds no background or border sprites.
			this.mNode = new FUITooltip.FUITooltipNode(parent.Name + ".Tooltip");
		}
		this.mNode.Show(parent, this.mWidth, this.mLines);
		// Docked after Show because Show computes TooltipSize.
		this.mNode.DockOutside(parent, this.mDock, this.mNode.TooltipSize, this.GetTooltipOffset());
		this.mNode.MarkDirtyRecursive();
		this.mNode.SelfResizeExtents();
	}

	public void HideTooltip()
	{
		if (this.mNode != null)
		{
			this.mNode.Hide();
		}
	}

	public Vector2 GetTooltipOffset()
	{
		// The offset pushes the tooltip away from the collider along the dock side, and corner
		// docks use both axes. Example: with Offset (8, 8), BottomLeft gives (-8, -8). Any other
		// dock value gives zero.
		switch (this.mDock)
		{
		case OuterDock.Left:
		case OuterDock.LeftAlignTop:
		case OuterDock.LeftAlignBottom:
			return new Vector2(-this.Offset.x, 0f);
		case OuterDock.Right:
		case OuterDock.RightAlignTop:
		case OuterDock.RightAlignBottom:
			return new Vector2(this.Offset.x, 0f);
		case OuterDock.Top:
		case OuterDock.TopAlignLeft:
		case OuterDock.TopAlignRight:
			return new Vector2(0f, this.Offset.y);
		case OuterDock.Bottom:
		case OuterDock.BottomAlignLeft:
		case OuterDock.BottomAlignRight:
			return new Vector2(0f, -this.Offset.y);
		case OuterDock.TopLeft:
				return new Vector2(-this.Offset.x, this.Offset.y);
		case OuterDock.TopRight:
			return new Vector2(this.Offset.x, this.Offset.y);
		case OuterDock.BottomLeft:
			return new Vector2(-this.Offset.x, -this.Offset.y);
		case OuterDock.BottomRight:
			return new Vector2(this.Offset.x, -this.Offset.y);
		}
		return Vector2.zero;
	}

	public bool HasContents
	{
		get
		{
			return this.mLines.Count > 0;
		}
	}

	public bool IsShowing
	{
		get
		{
			return this.mNode != null && this.mNode.IsShowing;
		}
	}
}
