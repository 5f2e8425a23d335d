using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Positions its stacked children in the current mode each time it self-resizes. Only children
/// added through StackChild have entries, and only entries are laid out.
/// </summary>
public class FNodeStack : FDimNode
{
	/// <summary>
	/// The default distance between stacked elements.
	/// </summary>
	public float BetweenItemDefaultMargin { get; set; }
	/// <summary>
	/// This is the dimensions of the fanned stack size, and thus all the nodes within, when in fanned mode.
	/// </summary>
	public Vector2 FanDimensions { get; set; }
	/// <summary>
	/// The degree limit that the nodes are fanned out from when in fanned mode.
	/// </summary>
	public float FanEndRotation { get; set; }
	/// <summary>
	/// The distance from the surface of the radial arm to its center, which is used to fan the stack.
	/// </summary>
	public float FanRadius { get; set; }
	/// <summary>
	/// This is the extra width introduced to fan the stack.  The larger the value, the more the nodes that are
	/// within the stack are spaced out.
	/// </summary>
	public float FanExtraWidth { get; set; }

	/// <summary>
	/// The entries within this stack.
	/// </summary>
	protected List<FStackEntry> mStackEntries = new List<FStackEntry>();
	/// <summary>
	/// A reference to the rendering mode for this stack.
	/// </summary>
	protected Modes mMode = Modes.FromTop;
	/// <summary>
	/// Gets the rendering mode.
	/// </summary>
	/// <value>
	/// The rendering mode.
	/// </value>
	public Modes Mode { get { return mMode; } }
	/// <summary>
	/// A reference to the alignment direction.
	/// </summary>
	protected Sides mAlignment = Sides.CenterX;
	/// <summary>
	/// Gets the alignment direction.
	/// </summary>
	/// <value>
	/// The alignment direction.
	/// </value>
	public Sides Alignment { get { return mAlignment; } }

	/// <summary>
	/// A reference to the method to call when stacking or laying out the stack.
	/// </summary>
	private Action LayoutStackedNodesFunc;

	/// <summary>
	/// Gets the stack entries.
	/// </summary>
	public List<FStackEntry> StackEntries
	{
		get
		{
			return mStackEntries;
		}
	}

	/// <summary>
	/// The type of stack rendering.
	/// - FromBottom
	/// - FromTop
	/// - CenteredY
	/// - FromLeft
	/// - FromRight
	/// - CenteredX
	/// </summary>
	public enum Modes
	{
		FromBottom,
		FromTop,
		CenteredY,
		FromLeft,
		FromRight,
		CenteredX,
		FannedX,
		FannedXInverted,
		// other names the callers use for the same modes
		Vertical = FromTop,
		TopToBottom = FromTop,
		UpwardsBehindLast = FromBottom,
		Center = CenteredY,
		Horizontal = FromLeft,
		LeftToRight = FromLeft,
		Row = FromLeft,
		RightAligned = FromRight,
		HorizCenter = CenteredX,
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="FNodeStack"/> class.
	/// </summary>
	public FNodeStack(string name, Modes mode, float betweenItemDefaultMargin = 0f) : base(name)
	{
		BetweenItemDefaultMargin = betweenItemDefaultMargin;
		
		SetMode(mode);
	}

	/// <summary>
	/// Sets the mode this node stack is operating in.
	/// </summary>
	/// <param name="mode">
	/// The mode to set this node stack to operate in.
	/// <para> - </para>
	/// <para>FromBottom/FromTop/CenteredY/FromLeft/FromRight/CenteredX</para>
	/// </param>
	public void SetMode(Modes mode)
	{
		mMode = mode;
		SetModeValues();
	}

	/// <summary>
	/// Sets the mode specific values based on the current rendering mode.
	/// </summary>
	protected void SetModeValues()
	{
		// Vertical modes centre their items horizontally (CenterX). Horizontal and fanned modes
		// centre them vertically (CenterY). Every enum value has a case, so the layout function is
		// always set.
		switch(mMode)
		{
			case Modes.FromBottom:
			{
				mAlignment = Sides.CenterX;
				LayoutStackedNodesFunc = LayoutFromBottom;
				break;
			}
			case Modes.FromTop:
			{
				mAlignment = Sides.CenterX;
				LayoutStackedNodesFunc = LayoutFromTop;
				break;
			}
			case Modes.CenteredY:
			{
				mAlignment = Sides.CenterX;
				LayoutStackedNodesFunc = LayoutCenteredY;
				break;
			}
			case Modes.FromLeft:
			{
				mAlignment = Sides.CenterY;
				LayoutStackedNodesFunc = LayoutFromLeft;
				break;
			}
			case Modes.FromRight:
			{
				mAlignment = Sides.CenterY;
				LayoutStackedNodesFunc = LayoutFromRight;
				break;
			}
			case Modes.CenteredX:
			{
				mAlignment = Sides.CenterY;
				LayoutStackedNodesFunc = LayoutCenteredX;
				break;
			}
			case Modes.FannedX:
			{
				mAlignment = Sides.CenterY;
				LayoutStackedNodesFunc = LayoutFannedX;
				break;
			}
			case Modes.FannedXInverted:
			{
				mAlignment = Sides.CenterY;
				LayoutStackedNodesFunc = LayoutFannedXInverted;
				break;
			}
		}
	}

	/// <summary>
	/// Clears the stack.
	/// </summary>
	/// <param name="cleanup">This parameter indicates whether or not to cleanup the nodes within the stack.</param>
	public virtual void ClearStack(bool cleanup = false)
	{
		for(int i = mStackEntries.Count - 1; i >= 0; --i)
		{
			var entry = mStackEntries[i];
			var node = entry.Node;
			
			// Entries whose node is null are skipped, but the whole list is still cleared
			// afterwards.
			if(node != null)
			{
				if(cleanup)
				{
					FNode.Cleanup(node);
				}
				else
				{
					node.Unparent();
				}
			}
		}
		
		mStackEntries.Clear();
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Stacks the child.
	/// </summary>
	/// <param name="node">The node.</param>
	/// <param name="size">The size.</param>
	/// <param name="offset">The offset.</param>
	public void StackChild(FNode node, Vector2 size, Vector2 offset = default(Vector2))
	{
		if(node != null)
		{
			if(node.Parent != null)
			{
				// A node from another parent is detached first. A node already in this stack loses
				// its old entry, so re-stacking moves it to the end without a duplicate.
				if(node.Parent != this)
				{
					node.Unparent();
				}
				else
				{
					RemoveStackEntry(node);
				}
			}
			
			// The entry keeps the alignment of the mode current at this call. A later SetMode does
			// not update existing entries.
			mStackEntries.Add(new FStackEntry(node, Alignment, size, offset));
			node.SetParent(this);
			node.ClearPosition();
			
			MarkDirtyRecursive();
		}
	}

	/// <summary>
	/// Updates a given child node's offset.
	/// </summary>
	/// <param name="node">The node whose offset is being updated.</param>
	/// <param name="offset">The new offset for the given child node.</param>
	public void UpdateChildOffset(FNode node, Vector2 offset)
	{
		// Only the first matching entry changes. An unknown node is ignored without marking
		// anything dirty.
		for(int i = 0; i < mStackEntries.Count; ++i)
		{
			var entry = mStackEntries[i];
			
			if(entry.Node == node)
			{
				entry.Offset = offset;
				MarkDirtyRecursive();
				break;
			}
		}
	}

	/// <summary>
	/// Updates a given child node's size.
	/// </summary>
	/// <param name="node">The node whose size is being updated.</param>
	/// <param name="size">The new size for the given child node.</param>
	public void UpdateChildSize(FNode node, Vector2 size)
	{
		for(int i = 0; i < mStackEntries.Count; ++i)
		{
			var entry = mStackEntries[i];
			
			if(entry.Node == node)
			{
				entry.Size = size;
				MarkDirtyRecursive();
				break;
			}
		}
	}

	/// <summary>
	/// Removes a child node from this node.
	/// </summary>
	/// <param name="node">The child node.</param>
	public override void RemoveChild(FNode node)
	{
		if(node != null)
		{
			// The entry is dropped before the base removal, so the node is no longer laid out.
			RemoveStackEntry(node);
			base.RemoveChild(node);
		}
	}

	/// <summary>
	/// Removes a given stack entry.
	/// </summary>
	/// <param name="node">The stack entry to remove.</param>
	protected void RemoveStackEntry(FNode node)
	{
		for(int i = 0; i < mStackEntries.Count; ++i)
		{
			var entry = mStackEntries[i];
			
			if(entry.Node == node)
			{
				mStackEntries.Remove(entry);
				break;
			}
		}
	}

	/// <summary>
	/// Removes all the children.
	/// </summary>
	public void RemoveAll()
	{
		// Unlike ClearStack, this does not mark the stack dirty.
		RemoveChildren();
		mStackEntries.Clear();
	}

	/// <summary>
	/// Layout the stack elements from the bottom to the top.
	/// </summary>
	protected void LayoutFromBottom()
	{
		if(mStackEntries.Count > 0)
		{
			FNode prevNode = this;
			
			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				var entry = mStackEntries[i];
				var node = entry.Node;
				
				// The first entry docks inside the stack's edge. Each later entry docks outside
				// the previous one, with the margin added to its offset.
				if(prevNode == this)
				{
					node.DockInside(prevNode, InnerDock.Bottom, entry.Size, entry.Offset);
				}
				else
				{
					node.DockOutside(prevNode, OuterDock.Top, entry.Size, entry.Offset.x, entry.Offset.y + BetweenItemDefaultMargin);
				}
				
				prevNode = node;
			}
		}
	}

	/// <summary>
	/// Layout the stack elements from the top to the bottom.
	/// </summary>
	protected void LayoutFromTop()
	{
		if(mStackEntries.Count > 0)
		{
			FNode prevNode = this;
			
			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				var entry = mStackEntries[i];
				var node = entry.Node;
				
				if(prevNode == this)
				{
					node.DockInside(prevNode, InnerDock.Top, entry.Size, entry.Offset);
				}
				else
				{
					node.DockOutside(prevNode, OuterDock.Bottom, entry.Size, entry.Offset.x, entry.Offset.y - BetweenItemDefaultMargin);
				}
				
				prevNode = node;
			}
		}
	}

	/// <summary>
	/// Layout the stack elements from the right to the left.
	/// </summary>
	protected void LayoutFromRight()
	{
		if(mStackEntries.Count > 0)
		{
			FNode prevNode = this;
			
			// Walking from the last entry means the last item sits against the right edge. List
			// order therefore reads left to right, as it does in FromLeft.
			for(int i = mStackEntries.Count - 1; i >= 0; --i)
			{
				var entry = mStackEntries[i];
				var node = entry.Node;
				
				if(prevNode == this)
				{
					node.DockInside(prevNode, InnerDock.Right, entry.Size, entry.Offset);
				}
				else
				{
					node.DockOutside(prevNode, OuterDock.Left, entry.Size, entry.Offset.x - BetweenItemDefaultMargin, entry.Offset.y);
				}
				
				prevNode = node;
			}
		}
	}

	/// <summary>
	/// Layout the stack elements from the left to the right.
	/// </summary>
	protected void LayoutFromLeft()
	{
		if(mStackEntries.Count > 0)
		{
			FNode prevNode = this;
			
			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				var entry = mStackEntries[i];
				var node = entry.Node;
				
				if(prevNode == this)
				{
					node.DockInside(prevNode, InnerDock.Left, entry.Size, entry.Offset);
				}
				else
				{
					node.DockOutside(prevNode, OuterDock.Right, entry.Size, entry.Offset.x + BetweenItemDefaultMargin, entry.Offset.y);
				}
				
				prevNode = node;
			}
		}
	}

	/// <summary>
	/// Layout the stack elements vertically, centered along the Y axis.
	/// </summary>
	protected void LayoutCenteredY()
	{
		if(mStackEntries.Count > 0)
		{
			FNode prevNode = this;
			var prevPoint = VertSide.CenterY;

			// Accumulate the half heights of the entries.
			var y = 0.5f * BetweenItemDefaultMargin * (mStackEntries.Count - 1);

			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				y += 0.5f * (mStackEntries[i].Size.y + mStackEntries[i].Offset.y);
			}

			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				var entry = mStackEntries[i];
				// Later items hang below the previous bottom by the margin plus their own offset,
				// so a positive Offset.y pushes an item down.
				var yMargin = (i == 0) ? y + entry.Offset.y : -(BetweenItemDefaultMargin + entry.Offset.y);
				var node = entry.Node;
				var halfWidth = entry.Size.x * 0.5f;

				node.DockCustom(this, HorizSide.CenterX, entry.Offset.x - halfWidth, this, HorizSide.CenterX, entry.Offset.x + halfWidth,
								prevNode, prevPoint, yMargin, prevNode, prevPoint, yMargin - entry.Size.y);

				prevNode = node;
				prevPoint = VertSide.Bottom;
			}
		}
	}

	/// <summary>
	/// Layout the stack elements horizontally, centered along the X axis.
	/// </summary>
	protected void LayoutCenteredX()
	{
		if(mStackEntries.Count > 0)
		{
			FNode prevNode = this;
			var prevPoint = HorizSide.CenterX;

			// Accumulate the half widths of the entries.
			var x = -0.5f * BetweenItemDefaultMargin * (mStackEntries.Count - 1);

			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				x += -0.5f * (mStackEntries[i].Size.x + mStackEntries[i].Offset.x);
			}

			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				var entry = mStackEntries[i];
				var xMargin = (i == 0) ? x + entry.Offset.x : BetweenItemDefaultMargin + entry.Offset.x;
				var node = entry.Node;
				var halfHeight = entry.Size.y * 0.5f;

				node.DockCustom(prevNode, prevPoint, xMargin, prevNode, prevPoint, xMargin + entry.Size.x,
								this, VertSide.CenterY, entry.Offset.y + halfHeight, this, VertSide.CenterY, entry.Offset.y - halfHeight);

				prevNode = node;
				prevPoint = HorizSide.Right;
			}
		}
	}

	/// <summary>
	/// Layout the stack elements in a fan, centered along the X axis.
	/// </summary>
	protected void LayoutFannedX()
	{
		LayoutFannedXBase(false);
	}

	/// <summary>
	/// Layout the stack elements in a inverted fan, centered along the X axis.
	/// </summary>
	protected void LayoutFannedXInverted()
	{
		LayoutFannedXBase(true);
	}

	protected void LayoutFannedXBase(bool isInverted)
	{
		if(mStackEntries.Count > 0)
		{
			// Unscaled total width of all items plus the margins between them.
			var x = BetweenItemDefaultMargin * (mStackEntries.Count - 1);

			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				x += mStackEntries[i].Size.x + mStackEntries[i].Offset.x;
			}

			var fanSize = FanDimensions.x;

			// Fewer than five items get a proportional share of the fan width. Example: 2 items
			// with FanDimensions.x 500 get 200.
			if(mStackEntries.Count < 5)
			{
				fanSize = ((float)mStackEntries.Count / 5) * FanDimensions.x;
			}

			var scale = 1f;

			// Only the step between items shrinks by scale (see the advance at the loop end). Item
			// sizes are not scaled.
			if(x > fanSize)
			{
				scale = fanSize / x;
				x = fanSize;
			}

			var incRotation = 0.0f;

			if(mStackEntries.Count > 1)
			{
				// Rotations are spread evenly from -FanEndRotation to +FanEndRotation. Example: 5
				// items at 20 degrees step by 10: -20, -10, 0, 10, 20.
				incRotation = (FanEndRotation * 2) / (mStackEntries.Count - 1);
			}

			// height0 is the arm height at the outer angle. Each item's lift is its own arm height
			// minus this, tripled, so edge items sit at 0. Example: radius 100, end 20: height0 ≈
			// 93.97, and the centre item lifts (100 - 93.97) × 3 ≈ 18.1.
			var height0 = FanRadius * Mathf.Sin((90f - FanEndRotation) * Mathf.Deg2Rad);
			var currentRotation = -FanEndRotation;

			var xMargin = -x / 2f;

			// Get the dynamic fan width.
			var fanWidth = FanExtraWidth;
			var hasMultipleStackEntries = mStackEntries.Count > 1;
			var hasFanWidth = fanWidth > float.Epsilon && hasMultipleStackEntries;
			// Inverted flips both the lift and the applied rotation.
			var multiplier = isInverted ? -1f : 1f;
			
			for(int i = 0; i < mStackEntries.Count; ++i)
			{
				var height1 = FanRadius * Mathf.Sin((90f - currentRotation) * Mathf.Deg2Rad);
				var heightTweened = height1 - height0;
				heightTweened *= 3f;

				var entry = mStackEntries[i];
				var node = entry.Node;
				// With extra width and more than one item, each item is shifted left by half its
				// widened width, and its docked span is widened by FanExtraWidth.
				var fanHalfDWidth = hasFanWidth ? 0.5f * (entry.Size.x + fanWidth) : 0f;
				var fanWidthTweened = entry.Size.x + fanWidth;
				var halfHeight = entry.Size.y * 0.5f;
				var fanXMargin = xMargin + entry.Offset.x - fanHalfDWidth;
				var fanYMargin = (multiplier * heightTweened) + entry.Offset.y;

				node.DockCustom(this, HorizSide.CenterX, fanXMargin, this, HorizSide.CenterX, fanWidthTweened + fanXMargin,
					this, VertSide.CenterY, halfHeight + fanYMargin, this, VertSide.CenterY, -halfHeight + fanYMargin);

				// A single item is never rotated.
				if(hasMultipleStackEntries)
				{
					node.SetRotation(multiplier * currentRotation);
				}

				// HackFinalRotation stores the rotation without the inversion sign, while
				// HackFinalY includes it.
				node.HackFinalRotation = currentRotation;
				node.HackFinalY = multiplier * heightTweened + entry.Offset.y;

				currentRotation += incRotation;
				xMargin += (entry.Size.x + fanWidth) * scale;
			}
		}
	}

	/// <summary>
	/// Self resizes this node's extents to match those of all of its children and then self positions too.
	/// </summary>
	public override void SelfResizeExtents()
	{
		// Extents are taken before this call lays the children out.
		if(HasConstraints() && CalculateExtents())
		{
			var extents = GetExtentsForSelfResizeOverload();

			Position = extents.center;
			Width = extents.width;
			Height = extents.height;
		}

		if(LayoutStackedNodesFunc != null)
		{
			LayoutStackedNodesFunc();
		}
	}
}
