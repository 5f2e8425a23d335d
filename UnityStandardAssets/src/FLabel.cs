/*
 * Turns a raw string, optionally with markup, into positioned letter quads and writes them into
 * shared sprite-atlas render layers. Property setters only raise dirty flags and call Invalidate.
 * RedrawPrep then consumes those flags: CreateTextQuads builds spans, asks FTextBuilder for quad
 * lines through the bitmap or dynamic builder picked in SetFont, may step the point size up or
 * down to fit Extents, and justifies each line in UpdateLocalPosition. RedrawInternal decides
 * whether the mesh is dirty and calls PopulateRenderLayer, which binds the label to the layers it
 * writes and releases the ones it stopped using. SetFont must run before quads can be built,
 * because it assigns the builder delegate.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
 
public class FLabel : FNode
{
    /// <summary>
    /// Step size used when point sizes are not clamped to real font sizes. CanIncPointSize and
    /// CanDecPointSize move by this many points, capped at mDesiredPtSize or mMinimumPointSize.
    /// </summary>
    protected const float cPointSizeIncrement = 2.0f;

    /// <summary>
    /// When false, DoTextUpdate skips markup parsing and wraps the whole raw text in one plain
    /// span.
    /// </summary>
    protected bool mUsesMarkup = true;
    /// <summary>
    /// Rebuilt by DoTextUpdate only while mDoSpansNeedUpdate is set. The list is handed to
    /// FTextBuilder and scanned by ProcessFontFailure.
    /// </summary>
    protected List<FTextSpan> mSpans = new List<FTextSpan>();

    /// <summary>
    /// Placement of the text inside Extents, read by GetOffsetForJustificationX and
    /// GetOffsetForJustificationY.
    /// </summary>
    protected FNode.Sides mJustificationX = FNode.Sides.CenterX;
    protected FNode.Sides mJustificationY = FNode.Sides.CenterY;

    /// <summary>
    /// Shrink-to-fit and ellipses are mutually exclusive. The constructor and ShrinkToFitContainer
    /// clear ellipses when shrinking is on, and ConvertToEllipses refuses to change while
    /// shrinking.
    /// </summary>
    protected bool mShrinkToFitContainer = true;
    protected bool mConvertToEllipses    = true;
    /// <summary>
    /// When true, SetPointSize keeps the local scale at 1, and size steps go through real font
    /// sizes instead of scaling a single font.
    /// </summary>
    protected bool mClampToFontPointSize = true;

    /// <summary>
    /// Chosen by SetFont. For bitmap fonts SetPointSize replaces it with the size-matched font on
    /// every call.
    /// </summary>
    protected FFont mBaseFont;
    /// <summary>
    /// Set after ProcessFontFailure switches fonts, so the next failure checks the fallback font
    /// rather than the base one.
    /// </summary>
    protected FFont mFallBackFont;
    protected bool mMaxFallBackReached = false; //Has there been a font referenced that is actually missing letters, even in the max fallback font?
    /// <summary>
    /// Holds the name after any dynamic, hybrid or sprite conversion in SetFont, not necessarily
    /// the name the caller passed.
    /// </summary>
    protected string mFontStyleName;
    /// <summary>
    /// -1 means not yet set. SetPointSize records a value only when it is negative or forced, so
    /// the fit loop's steps never overwrite the target; CanIncPointSize uses it as the upper bound.
    /// </summary>
    protected float mDesiredPtSize = -1.0f;
    /// <summary>
    /// Lower bound for CanDecPointSize. It stays -1 until SetFont reads the style's smallest size
    /// or applies the dynamic minimum of 6.
    /// </summary>
    protected float mMinimumPointSize = -1.0f;
    /// <summary>
    /// While true, the fit loop in CreateTextQuads first tries to grow the text. It is cleared once
    /// growing fails or shrinking starts, and set again by ResetText and SelfResizeExtents.
    /// </summary>
    protected bool mTryExpand = true;

    /// <summary>
    /// Ratio between the local scale and the font scale. It is passed to FTextBuilder only when
    /// shrink-to-fit is on and the extents are positive.
    /// </summary>
    protected float mWrapScale = 1.0f;

    /// <summary>
    /// Integer size requested from dynamic fonts. It is at least 6 whenever it is set through
    /// SetPointSize.
    /// </summary>
    protected int mDynamicFontSize = 32;

    protected string mRawText;
    /// <summary>
    /// Parsed markup reused by DoTextUpdate. It is cleared when the text changes, so the next span
    /// update parses the text again.
    /// </summary>
    protected System.Xml.XmlDocument mMarkupDoc;
    protected Vector2 mCursorPosition = Vector2.zero;

    /// <summary>
    /// Null when there is no text, no font, or when the builder failed for a missing character.
    /// </summary>
    protected List<FLetterQuadLine> mLetterQuadLines;
    /// <summary>
    /// Used only when FConfigCore.LabelGeomCache is on. Invalidate marks it dirty.
    /// </summary>
    protected FLabelGeomCache mGeomCache = new FLabelGeomCache();

    /// <summary>
    /// Read by RedrawInternal to decide whether the render layers must be written again.
    /// </summary>
    protected bool mMeshIsDirty = false;

    /// <summary>
    /// Applied to the node matrix in UpdateLocalMatrix and multiplied into TextWidth and
    /// TextHeight.
    /// </summary>
    protected Vector2 mLocalScale;
    protected FMatrix mLocalConcatenatedMatrix;
    protected float mLineHeightDelta;
    protected float mLetterSpacingDelta;

    protected bool mDoesTextNeedUpdate = false; //This tracks if anything changing requires the text to be re-calculated and re-layed-out/measured/etc.
    protected bool mDoesLocalPositionNeedUpdate = false; //This tracks if anything changing requires the text to be re-laid-out locally, but not re-measured.
    /// <summary>
    /// Consumed at the end of RedrawPrep and by the DefaultCursorPosition getter, both through
    /// UpdateJustification.
    /// </summary>
    protected bool mDoesJustificationNeedUpdate = false;
    /// <summary>
    /// Set whenever the text, owner or color changes, so DoTextUpdate rebuilds spans; other
    /// invalidations keep the spans.
    /// </summary>
    protected bool mDoSpansNeedUpdate = false;
    /// <summary>
    /// When set, UpdateJustification turns the extents into clip sizes in unscaled text units.
    /// </summary>
    protected bool mClipX = false;
    protected bool mClipY = false;

    /// <summary>
    /// Local bounds of all laid-out lines, written by UpdateLocalPosition and scaled by TextWidth
    /// and TextHeight.
    /// </summary>
    protected Rect mTextRect = new Rect();

    /// <summary>
    /// Passed to FTextBuilder with every quad build. The default int.MaxValue places no limit on
    /// the shown letters.
    /// </summary>
    protected int mTypewriterPos = int.MaxValue;

    /// <summary>
    /// Layers this label wrote into during the last populate pass. The next pass compares against
    /// them to release layers it no longer uses.
    /// </summary>
    protected List<FRenderLayer> mLastRenderLayers = new List<FRenderLayer>();

    /// <summary>
    /// Last value RedrawPrep saw for aTuneVisualAdjustments; a difference forces the text to be
    /// rebuilt.
    /// </summary>
    private Vector4 aTuneVisualAdjustmentsLast = Vector4.zero;

    /// <summary>
    /// Collects the 3D facet layers filled while mLabelMaking3D is set.
    /// </summary>
    private List<FRenderLayerSpriteAtlas> tempRenderLayers = new List<FRenderLayerSpriteAtlas>();

    /// <summary>
    /// Set when the builder returns null. CreateTextQuads stops early, and the next RedrawPrep
    /// clears the flag and forces a rebuild with the fallback font.
    /// </summary>
    private bool mFailureToGetChar = false;
    /// <summary>
    /// Switches both populate paths from shared stage layers to 3D facet layers.
    /// </summary>
    private bool mLabelMaking3D = false;

    /// <summary>
    /// Changing the position invalidates the label, so the quads are rebuilt with the new limit.
    /// </summary>
    public int TypewriterPos
    {
        get { return mTypewriterPos; }
        set 
        {
            int oldPos = mTypewriterPos;
            mTypewriterPos = value;
            if (oldPos != value) { Invalidate(); }
        }
    }

    protected Vector2 mDefaultCursorPosition = Vector2.zero;
    /// <summary>
    /// Each read runs UpdateJustification, which also recomputes the clip sizes and schedules a
    /// local re-layout.
    /// </summary>
    public Vector2 DefaultCursorPosition
    {
        get 
        {
            UpdateJustification();
            return mDefaultCursorPosition; 
        }
    }

    /// <summary>
    /// A new minimum restores the desired size through ResetText, so the fit loop starts again from
    /// the full size.
    /// </summary>
    public float MinPointSize
    {
        get { return mMinimumPointSize; }
        set
        {
            if (mMinimumPointSize != value)
            {
                mMinimumPointSize = value;
                ResetText();
            }
        }
    }

    public bool UsesMarkup
    {
        get { return mUsesMarkup; }
        set { if (mUsesMarkup != value) { mUsesMarkup = value; Invalidate(); } }
    }

    public FontStyle Style
    {
        get { return mDynamicFontStyle; }
        set { if (mDynamicFontStyle != value) { mDynamicFontStyle = value; Invalidate(); } }
    }

    /// <summary>
    /// The order matters: the cached markup document is dropped and spans are flagged before
    /// invalidating, so the next DoTextUpdate parses the new string.
    /// </summary>
    public virtual string Text
    {
        get { return mRawText; }
        set
        {
            if (mRawText != value)
            {
                mRawText = value;

                mMarkupDoc = null;
                mDoSpansNeedUpdate = true;
                Invalidate();
                MarkDirtyRecursive();
                mDoesJustificationNeedUpdate = true;
            }
        }
    }

    /// <summary>
    /// Does everything the Text setter does without needing a new string, so markup is parsed again
    /// and spans are rebuilt.
    /// </summary>
    public virtual void ForceRefresh()
    {
        mMarkupDoc = null;
        mDoSpansNeedUpdate = true;
        Invalidate();
        MarkDirtyRecursive();
        mDoesJustificationNeedUpdate = true;
    }

    /// <summary>
    /// The owner ID is passed to the markup span builder, so spans built for the old owner are
    /// rebuilt.
    /// </summary>
    public override void SetOwnerPlayerID(int ownerPID)
    {
        base.SetOwnerPlayerID(ownerPID);
        ForceRefresh();
    }

    public FNode.Sides JustificationX
    {
        get { return mJustificationX; }
        set { if (mJustificationX != value) { mJustificationX = value; mDoesJustificationNeedUpdate = true; } }
    }

    public FNode.Sides JustificationY
    {
        get { return mJustificationY; }
        set { if (mJustificationY != value) { mJustificationY = value; mDoesJustificationNeedUpdate = true; } }
    }

    /// <summary>
    /// Marks the matrix dirty so UpdateLocalMatrix applies the new scale to
    /// mLocalConcatenatedMatrix.
    /// </summary>
    public virtual Vector2 LocalScale
    {
        get { return mLocalScale; }
        set { if (mLocalScale != value) { mLocalScale = value; MatrixIsDirty = true; } }
    }

    public FFont Font
    {
        get { return mBaseFont; }
    }

    /// <summary>
    /// Builds the quads lazily if needed. The result is in parent units: a rect 100 wide with
    /// ScaleX 2 and a local scale of 0.5 gives 100.
    /// </summary>
    public float TextWidth
    {
        get
        {
            if (mDoesTextNeedUpdate)
            {
                CreateTextQuads();
            }

            return mTextRect.width * ScaleX * mLocalScale.x;
        }
    }

    public float TextHeight
    {
        get
        {
            if (mDoesTextNeedUpdate)
            {
                CreateTextQuads();
            }

            return mTextRect.height * ScaleY * mLocalScale.y;
        }
    }

    protected FTextParams mTextParams;
    /// <summary>
    /// The setter replaces the parameters without invalidating; the other setters below call
    /// Invalidate themselves.
    /// </summary>
    public FTextParams TextParams
    {
        get { return mTextParams; }
        set { mTextParams = value; }
    }

    public bool Wrap
    {
        get { return mTextParams.Wrap; }
        set { if (mTextParams.Wrap != value) { mTextParams.Wrap = value; Invalidate(); } }
    }

    public float ClipWidth
    {
        get { return mTextParams.ClipWidth; }
        set { if (mTextParams.ClipWidth != value) { mTextParams.ClipWidth = value; Invalidate(); } }
    }

    public int WrapAddSpaces
    {
        get { return mTextParams.WrapAddSpaces; }
        set { if (mTextParams.WrapAddSpaces != value) { mTextParams.WrapAddSpaces = value; Invalidate(); } }
    }

    public bool ClipX
    {
        get { return mClipX; }
        set { if (mClipX != value) { mClipX = value; Invalidate(); } }
    }

    public bool ClipY
    {
        get { return mClipY; }
        set { if (mClipY != value) { mClipY = value; Invalidate(); } }
    }

    /// <summary>
    /// Flags spans for rebuilding as well, because the label color is copied into every span built
    /// by DoTextUpdate.
    /// </summary>
    public override Color Color
    {
        get { return mColor; }
        set
        {
            if (mColor != value)
            {
                Invalidate();
                mColor = value;
                AlphaIsDirty = true;
                mDoSpansNeedUpdate = true; //We need to resplit the text, to attach the new color to the texts
            }
        }
    }

    /// <summary>
    /// Dynamic fonts report the integer request size. Bitmap fonts report scale times the font's
    /// size, for example 0.5 × 48 = 24.
    /// </summary>
    public float PointSize
    {
        get 
        {
            if(mBaseFont.mIsDynamic)
            {
                return mDynamicFontSize;
            }
            else
            {
                return mLocalScale.x * mBaseFont.PointSize; 
            }
        }
    }

    /// <summary>
    /// Read by PopulateRenderLayerDirect for dynamic fonts. x and y are offsets divided by 48 and
    /// scaled with the point size, z and w scale the fake outline. A nonzero vector with w ≤ 0 is
    /// replaced by the font's values.
    /// </summary>
    public Vector4 aTuneVisualAdjustments
    {
        get;set;
    }

    protected FShader mShader;

    /// <summary>
    /// Sum of GetTotalQuadCount(false) over all lines. A change while on stage notifies the stage
    /// through HandleFacetsChanged.
    /// </summary>
    protected int mTotalNumberOfFacetsNeeded = 0;
    
    /// <summary>
    /// What FontStyle the font should use.
    /// </summary>
    protected FontStyle mDynamicFontStyle = FontStyle.Normal;

    /// <summary>
    /// For various technical reasons, use 6 as the minimum -- the system needs a bit of leeway for this to work.
    /// </summary>
    private const float cDynamicFontMinimumPointSize = 6;

    /// <summary>
    /// Assigned in SetFont to CreateTextQuadsInternal for bitmap fonts or CreateTextQuadsDynamic
    /// for dynamic fonts; it is null until SetFont runs.
    /// </summary>
    private Action CreateTextQuadsFunc;
    protected bool mIsDynamic = false;
    
    /// <summary>
    /// Both public constructors pass default text parameters; the second one uses an empty node
    /// name.
    /// </summary>
    public FLabel(string name, string fontStyleName, string text, float pointSize, bool shrinkToFitContainer = true, bool usesMarkup = true, bool convertToEllipses = false) : this(name, fontStyleName, text, new FTextParams(), pointSize, shrinkToFitContainer, usesMarkup, convertToEllipses) { }
    public FLabel(string fontStyleName, string text, float pointSize, bool shrinkToFitContainer = true, bool usesMarkup = true, bool convertToEllipses = false) : this(string.Empty, fontStyleName, text, new FTextParams(), pointSize, shrinkToFitContainer, usesMarkup, convertToEllipses) { }

    /// <summary>
    /// Order matters: Text is set before SetFont, so spans are already flagged when the font
    /// arrives. SetFont's early-return check cannot trigger here, because mDesiredPtSize is still
    /// -1.
    /// </summary>
    protected FLabel(string name, string fontStyleName, string text, FTextParams textParams, float pointSize, bool shrinkToFitContainer = true, bool usesMarkup = true, bool convertToEllipses = false) : base(name)
    {
        aTuneVisualAdjustments = Vector4.zero;
        mUsesMarkup = usesMarkup;

        mShrinkToFitContainer = shrinkToFitContainer;

        mConvertToEllipses = convertToEllipses;
        // Shrinking wins over ellipses regardless of the argument order.
        if(mShrinkToFitContainer){ mConvertToEllipses = false; }

        mLocalScale = Vector2.one;
        mLocalConcatenatedMatrix = new FMatrix();

        Color = Color.white;

        mTextParams = textParams;

        this.Text = text;
        this.SetFont(fontStyleName, pointSize);
        UpdateShader();
    }

    private int[] mPretendFontSizes = new int[]{ 6, 7, 8, 9, 10, 11, 12, 16, 20, 24, 28, 32, 36, 48, 64, 72, 96 };

    /// <summary>
    /// sameAsBefore compares against PointSize before any field changes. Bitmap fonts are looked up
    /// again by rounded size. Without clamping, the scale is value / font size: 18 on a 24-point
    /// font gives 0.75 for both the scale and mWrapScale.
    /// </summary>
    public void SetPointSize(float value, bool force = false)
    {
        bool sameAsBefore = value == PointSize;
        float fontScale = 1.0f;

        if(mBaseFont == null || !mBaseFont.mIsDynamic)
        {
            mBaseFont = Futile.AtlasManager.GetFontWithStyleAndSize(mFontStyleName, Mathf.RoundToInt(value));
        }

        if(mBaseFont != null && mBaseFont.mIsDynamic) 
        {            
            // Truncates after raising to 6, so 5.0 becomes 6 and 13.7 becomes 13.
            mDynamicFontSize = (int)Math.Max(cDynamicFontMinimumPointSize, value);
        }

        if (mClampToFontPointSize)
        {
            mLocalScale.Set(fontScale, fontScale);
            mWrapScale = 1.0f;

            // mIsDynamic must already be true here; SetFont sets it before calling this method so
            // dynamic sizes get clamped.
            if(mIsDynamic)
            {
                mDynamicFontSize = ClampDynamicFontSize(mDynamicFontSize);
            }
        }
        else
        {
            float invertedBaseFontPointSize = 1 / mBaseFont.PointSize; //Rather than dividing 6 times total, we'll just divide once, and multiply 6 times (muls are cheap)
            mLocalScale.x = value * invertedBaseFontPointSize;
            mLocalScale.y = value * invertedBaseFontPointSize;
            mWrapScale = mLocalScale.x / fontScale;
        }

        if (mDesiredPtSize < 0 || force)
        {
            mDesiredPtSize = value; //This is what the label wants to be, as far as the eye is concerned.  The actual different localscale/pointsize differences should be unimportant
        }

        // When the reported size is unchanged, nothing is invalidated, even though the font or
        // scale fields may have been reassigned above.
        if (sameAsBefore) { return; }
        Invalidate();
    }

    /// <summary>
    /// The early-return check compares the incoming name before any conversion. The fallback retry
    /// in ProcessFontFailure passes allowAutoDynamic false to skip the dynamic and hybrid
    /// conversions.
    /// </summary>
    public void SetFont(string fontStyleName, float pointSize, bool allowAutoDynamic = true)
    {
        if (mFontStyleName == fontStyleName && Mathf.Abs(mDesiredPtSize - pointSize) < Mathf.Epsilon) 
        { 
            return; 
        }

        bool convertFonts = FConfigCore.DynamicFonts;
        bool hybridFonts = FConfigCore.HybridDynamicFonts;

        //Automatically convert bitmap fonts to dynamic fonts if available
        if (allowAutoDynamic) 
        {
            // With the class constant set, the hybrid list takes priority; a plain dynamic
            // conversion happens only when dynamic fonts are enabled in config.
            if (FFont.cConvertBitmapFontsToDynamicFontsWhenPossible && hybridFonts != false)
            {
                fontStyleName = FFont.ConvertToDynamicFontHybridList(fontStyleName);
            }
            else if (FFont.cConvertBitmapFontsToDynamicFontsWhenPossible) 
            { 
                if(convertFonts) { fontStyleName = FFont.ConvertToDynamicFont(fontStyleName); }
            }
        }

        // When dynamic fonts are disabled in config, the name is always mapped to a sprite font,
        // even after a hybrid conversion above.
        if(!convertFonts) {
            fontStyleName = FFont.ConvertToDynamicFontToSpriteFont(fontStyleName);
        }

        mFontStyleName = fontStyleName;

        // A dynamic font was found. Its minimum becomes 6, the style resets to Normal, and the
        // font keeps a weak reference to the label, which does not keep the label alive.
        if (FFont.DynamicFonts.ContainsKey(fontStyleName))
        {
            mIsDynamic = true;
            mBaseFont = FFont.DynamicFonts[fontStyleName];
            mMinimumPointSize = cDynamicFontMinimumPointSize;
            mDesiredPtSize = pointSize;
            mDynamicFontSize = (int)pointSize;
            // Runs after mIsDynamic is set, so SetPointSize applies ClampDynamicFontSize when
            // clamping is on.
            SetPointSize(pointSize);
            mDynamicFontStyle = FontStyle.Normal;
            Font.mDFontLabels.Add(new System.WeakReference(this, false));
            CreateTextQuadsFunc = CreateTextQuadsDynamic;
            mIsDynamic = true;
        }
        else
        {
            // Bitmap path: the style's smallest size becomes the minimum. An unknown style falls
            // back to "DefaultStyle", whose minimum is used if it exists.
            FFontStyle customStyle = Futile.AtlasManager.GetFontStyle(mFontStyleName);
            if (customStyle != null)
            {
                mMinimumPointSize = customStyle.SmallestPointSize;
            }
            
            if (customStyle == null) //if we can't find that font style
            {
                mFontStyleName = "DefaultStyle"; //reset the custom style to default

                customStyle = Futile.AtlasManager.GetFontStyle(mFontStyleName);
                if (customStyle != null)
                {
                    mMinimumPointSize = customStyle.SmallestPointSize;
                }
            }
            
            mDesiredPtSize = pointSize;

            float fontScale = 1.0f;
            // Fetches a base font by rounded size. SetPointSize then fetches again by the same
            // rounded size and sets scale and desired size.
            mBaseFont = Futile.AtlasManager.GetBaseFontWithStyleAndSize(mFontStyleName, Mathf.RoundToInt(pointSize), out fontScale);

            SetPointSize(pointSize);
            CreateTextQuadsFunc = CreateTextQuadsInternal;
            mIsDynamic = false;
        }

        // The shader follows the newly chosen font.
        UpdateShader();
    }

    public void ShrinkToFitContainer(bool which)
    {
        if (mShrinkToFitContainer != which)
        {
            mShrinkToFitContainer = which;

            if (mShrinkToFitContainer) { mConvertToEllipses = false; }

            // Restores the desired size and reopens expansion so the new mode starts from the full
            // size.
            ResetText();
        }
    }

    public void ConvertToEllipses(bool which)
    {
        if (mConvertToEllipses != which)
        {
            // Ignored while shrinking, because the two modes are exclusive.
            if (!mShrinkToFitContainer) //you cant shrink and convert
            {
                mConvertToEllipses = which;
                ResetText();
            }
        }
    }

    public void ClampToFontPointSize(bool clamp)
    {
        if (mClampToFontPointSize != clamp)
        {
            mClampToFontPointSize = clamp;
            ResetText();
        }
    }

    /// <summary>
    /// Undoes any shrinking by the fit loop: the desired size is applied again and the next fit
    /// pass may grow before it shrinks.
    /// </summary>
    protected void ResetText()
    {
        SetPointSize(mDesiredPtSize);
        mTryExpand = true;
        Invalidate();
        MarkDirtyRecursive();
    }

    public void ShrinkToFitTests()
    {
    }

    /// <summary>
    /// Forces a full rebuild. mInValidationCounter makes RedrawPrep rebuild the text on each of the
    /// next 5 passes, or 2 when FConfigCore.LessLabelInv is set.
    /// </summary>
    public override void Invalidate()
    {
        mDoesTextNeedUpdate = true;
        mDoesJustificationNeedUpdate = true;

        mMeshIsDirty = true;
        mGeomCache.IsDirty = true;

        mInValidationCounter = 5; //This node should be invalidated its next 5 passes

        if (FConfigCore.LessLabelInv)
        {
            //We're testing if we still need double invalidation
            mInValidationCounter = 2;
        }
    }

    /// <summary>
    /// Drops the shader reference and, when pooling is on, returns quad data after the base
    /// disposal.
    /// </summary>
    public override void DelayedDispose()
    {
        base.DelayedDispose();
        ReleaseShader();
        ReleaseQuadData();
    }

    protected virtual void UpdateShader()
    {
        // Falls back to the default shader when no font is set.
        mShader = Font != null ? Font.FontShader : FShader.DefaultShader;
    }

    protected void ReleaseShader()
    {
        mShader = null;
    }

    /// <summary>
    /// Spans are rebuilt only when flagged. Markup reuses mMarkupDoc when it is cached; otherwise
    /// it parses mRawText and stores the document through the out argument. mDoesTextNeedUpdate is
    /// cleared either way.
    /// </summary>
    private void DoTextUpdate()
    {
        //Only calulate spans if they need it
        if (mDoSpansNeedUpdate)
        {
            if (mUsesMarkup)
            {
                if (mMarkupDoc != null) 
                {
                    mSpans = FTextBuilder.GetSpansFromMarkup(mMarkupDoc, mBaseFont, Color, mOwnerPlayerID); 
                }
                else
                {
                    mSpans = FTextBuilder.GetSpansFromMarkup(mRawText, mBaseFont, Color, mOwnerPlayerID, out mMarkupDoc);
                }
            }
            else
            {
                // Plain text path: one span carrying the raw text, base font, label color and
                // desired size.
                mSpans.Clear();

                FTextSpanString span = new FTextSpanString();
                span.Text = mRawText;
                span.Font = mBaseFont;
                span.Color = Color;

                span.PointSize = mDesiredPtSize;

                mSpans.Add(span);
            }

            mDoSpansNeedUpdate = false;
        }

        mDoesTextNeedUpdate = false;
    }

    /// <summary>
    /// allowShrink is true only when shrink mode is on, both extents are positive, and
    /// CanDecPointSize finds a smaller size. wrapScale is mWrapScale in that case and 1 otherwise.
    /// </summary>
    private void GetShrinkWrapSettings(out bool allowShrink, out float wrapScale)
    {
        allowShrink = false;
        wrapScale = 1.0f;

        Rect area = Extents;

        if (mShrinkToFitContainer && area.width > 0 && area.height > 0)
        {
            float lessPtSize;
            if (CanDecPointSize(out lessPtSize))
            {
                allowShrink = true;
            }

            wrapScale = mWrapScale;
        }
    }
    
    /// <summary>
    /// Returns each line's letter data to the pool only when FConfigCore.PoolFLetterQuad is on;
    /// otherwise the old list is just replaced by the next build.
    /// </summary>
    private void ReleaseQuadData()
    {
        if (FConfigCore.PoolFLetterQuad)
        {
            if (mLetterQuadLines != null)
            {
                for (int i = 0; i < mLetterQuadLines.Count; i++)
                {
                    mLetterQuadLines[i].ReleaseData(mIsDynamic);
                }
                mLetterQuadLines.Clear();
            }
        }
    }

    /// <summary>
    /// Bitmap build path. Spans are refreshed first, then the whole label is built again from
    /// scratch with a fixed size argument of 24 and FontStyle.Normal instead of the dynamic size
    /// and style.
    /// </summary>
    protected void CreateTextQuadsInternal()
    {
        if (mDoesTextNeedUpdate)
        {
            DoTextUpdate();
        }
        if (this.mBaseFont != null && mSpans.Count > 0)
        {
            // get guidelines for wrapping and stuff
            bool allowShrink;
            float wrapScale;
            GetShrinkWrapSettings(out allowShrink, out wrapScale);

            int oldQuadFaceCount = mTotalNumberOfFacetsNeeded;

            if (this.Wrap || mConvertToEllipses)
            {
                // An unset clip width (≤ 0) takes the extents width. The value persists in
                // mTextParams, so later builds keep it until it is changed.
                if (mTextParams.ClipWidth <=0f){ mTextParams.ClipWidth = this.Extents.width; }
            }

            //Re-make text
            ReleaseQuadData();
            bool bFallBack = false; //did we use a fallback font
            mLetterQuadLines = FTextBuilder.GetQuadInfoForText(mSpans, mTextParams, allowShrink, wrapScale, mConvertToEllipses, mBaseFont, out bFallBack, mMaxFallBackReached, 24, FontStyle.Normal, TypewriterPos);

            mTotalNumberOfFacetsNeeded = 0;

            // A null result means a character could not be built. ProcessFontFailure picks a
            // fallback font, and the flag makes the next RedrawPrep rebuild.
            if (mLetterQuadLines == null) //we have to start over, the font is bogus;
            {
                ProcessFontFailure(mSpans);
                mTotalNumberOfFacetsNeeded = 0;

                mFailureToGetChar = true; //This will be true for the 1 or 2 passes until the recalcs are done.

                return; 
            }
            else
            {
                int lines = mLetterQuadLines.Count;
                for (int i = 0; i < lines; i++)
                {
                        mTotalNumberOfFacetsNeeded += mLetterQuadLines[i].GetTotalQuadCount(false);
                }
            }

            // The stage is told only when the label is on stage and the total facet count actually
            // changed.
            if (mOnStage && mTotalNumberOfFacetsNeeded != oldQuadFaceCount)
            {
                //we need a bigger buffer!!
                mStage.HandleFacetsChanged();
            }

            UpdateLocalPosition();
        }
        else
        {
            // With no font or no spans, any previous quads are dropped, so nothing from an older
            // layout is rendered.
            ClearQuads();
        }
    }

    public void ClearQuads()
    {
        ReleaseQuadData();
        mLetterQuadLines = null;
        mTotalNumberOfFacetsNeeded = 0;
    }

    /// <summary>
    /// Dynamic build path. It differs from the bitmap path in querying shrink settings before the
    /// span update, in having no null-font or empty-span guard, and in passing mDynamicFontSize and
    /// mDynamicFontStyle to the builder.
    /// </summary>
    public void CreateTextQuadsDynamic()
    {
        //Do shrinking
        bool allowShrink;
        float wrapScale;
        GetShrinkWrapSettings(out allowShrink, out wrapScale);

        if (mDoesTextNeedUpdate)
        {
            DoTextUpdate();
        }

        int oldTotalNumberOfFacetsNeeded = mTotalNumberOfFacetsNeeded;
        if (Wrap || mConvertToEllipses) { if (mTextParams.ClipWidth <= 0f) mTextParams.ClipWidth = this.Extents.width; }

        ReleaseQuadData();
        bool bFallBack = false; //did we use a fallback font

        mLetterQuadLines = FTextBuilder.GetQuadInfoForText(mSpans, mTextParams, allowShrink, wrapScale, mConvertToEllipses, mBaseFont, out bFallBack, mMaxFallBackReached, mDynamicFontSize, mDynamicFontStyle, TypewriterPos);
        
        if (mLetterQuadLines == null) 
        {
            ProcessFontFailure(mSpans);
            mTotalNumberOfFacetsNeeded = 0;
            mFailureToGetChar = true; //This will be true for the 1 or 2 passes until the recalcs are done.
            return; 
        }

        mTotalNumberOfFacetsNeeded = 0;
        int lines = mLetterQuadLines.Count;

        for (int i = 0; i < lines; i++)
        {
            mTotalNumberOfFacetsNeeded += mLetterQuadLines[i].GetTotalQuadCount(false);
        }

        if (mOnStage && mTotalNumberOfFacetsNeeded != oldTotalNumberOfFacetsNeeded)
        {
            mStage.HandleFacetsChanged(); //we need a bigger buffer!!
        }
        
        UpdateLocalPosition();
    }

    /// <summary>
    /// Checks the fallback font if one was used before, otherwise the base font. The first string
    /// span with a missing character decides the fallback. If no span reports a missing character,
    /// nothing changes.
    /// </summary>
    private void ProcessFontFailure(List<FTextSpan> spans)
    {
        FFont fontToCheck = mBaseFont;
        if (mFallBackFont != null) { fontToCheck = mFallBackFont; }

        bool found = false;
        string missingString = "";

        for (int i = 0; i < spans.Count; i++)
        {
            if (spans[i] is FTextSpanString)
            {
                FTextSpanString span = spans[i] as FTextSpanString;
                if (fontToCheck.HasMissingChars(span.Text))
                {
                    found = true;
                    missingString = span.Text;
                    break;
                }
            }
        }

        if (found)
        {
            bool maxReached;
            // maxReached is stored in mMaxFallBackReached and passed to every later FTextBuilder
            // call.
            string newFontName = FFont.GetFallBackFont(fontToCheck, mFontStyleName, missingString, out maxReached);

            // Switches to the fallback at the current size, possibly shrunk by the fit loop, which
            // SetFont then records as the new desired size.
            SetFont(newFontName, PointSize, false);
            mFallBackFont = mBaseFont; //Make a note of where we were, so we don't ruin our test.
            mMaxFallBackReached = maxReached;
        }

    }
    

    private void DoShrinkToFitLoop() 
    {
    }

    /// <summary>
    /// Only for dynamic fonts: rebuilds the quads and writes the layers directly, bypassing the
    /// geometry cache.
    /// </summary>
    public void ForceUpdateUVs()
    {
        if (mIsDynamic)
        {
            CreateTextQuads();
            PopulateRenderLayerDirect();
        }
    }

    //Here we test to see if the size of the text is greater than the size of our container, and resize
    public void CreateTextQuads()
    {
        // Empty or null text drops quads and spans and clears the text flag, so nothing from the
        // old text is kept or rendered.
        if (string.IsNullOrEmpty(mRawText))
        {
            //we need to clear this out so we're not holding on to quads that aren't being used
            ClearQuads();
            mSpans.Clear();
            mDoesTextNeedUpdate = false;

            return;
        }

        CreateTextQuadsFunc();

        // After a font failure the fit loop is skipped; the retry happens on the next RedrawPrep.
        if (mFailureToGetChar) { return; }

        Rect area = Extents;

        bool debugMe = DebugMe;

        // Fit loop with at most 10 rebuilds. With extents 200×50 and text 230×40 and no expansion,
        // the width overshoot of 30 exceeds 3, so DecPointSize steps down and the quads are
        // rebuilt until both overshoots are at most 3 or no smaller size exists.
        if (mShrinkToFitContainer && area.width > 0 && area.height > 0)
        {
            //Shrink it
            int i = 0;
            while (i++ < 10)
            {
                if (mTryExpand)
                {   //Attempt to increase the font point size to where at least one of the dimensions is the same as the conatiner.  Goal is to reduce the number of steps needed when resizing.

                    // Growth is tried while either dimension is under 90% of the extents. When
                    // IncPointSize cannot step further, expansion is switched off and the loop
                    // moves on to the fit check.
                    if (this.TextWidth < this.Extents.width * 0.9f || this.TextHeight < this.Extents.height * 0.9f)
                    {
                        if (this.IncPointSize()) { CreateTextQuadsFunc(); }
                        else
                        {
                            mTryExpand = false;
                        }
                        if (mFailureToGetChar) { return; }
                        continue;
                    }
                }

                if (this.TextWidth - this.Extents.width <= 3 && this.TextHeight - this.Extents.height <= 3)
                {
                    break;
                }

                // Once any shrinking is needed, expansion stays off until ResetText or
                // SelfResizeExtents turns it back on, so the loop cannot swing back and forth
                // between sizes.
                mTryExpand = false;

                if (this.DecPointSize())
                {
                    CreateTextQuadsFunc();
                }
                else
                {
                    // can't reduce font size
                    break;
                }
                if (mFailureToGetChar) { return; }
            }
        }
    }

    override protected void UpdateLocalMatrix()
    {
        // Combines the node's concatenated matrix with the local scale. Both populate paths
        // transform vertices through the result.
        mLocalConcatenatedMatrix.PreScale(mLocalScale.x, mLocalScale.y, mConcatenatedMatrix);
    }

    /// <summary>
    /// Counts the same way as mTotalNumberOfFacetsNeeded, by summing GetTotalQuadCount(false) per
    /// line, but from the current lines.
    /// </summary>
    public int GetTotalQuadCount()
    {
        int total = 0;
        if (mLetterQuadLines != null)
        {
            int lines = mLetterQuadLines.Count;
            for (int i = 0; i < lines; i++){ total += mLetterQuadLines[i].GetTotalQuadCount(false); }
        }

        return total;
    }

    /// <summary>
    /// Returns 0 when no lines exist, so callers can loop without a null check.
    /// </summary>
    protected int GetQuadLineCount()
    {
        if (mLetterQuadLines == null) { return 0; }

        return mLetterQuadLines.Count;
    }

    public void UpdateLocalPosition()
    {
        mDoesLocalPositionNeedUpdate = false;

        int lines = GetQuadLineCount();
        if (lines > 0)
        {
            float min = float.MaxValue;
            float max = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            float offsetY;

            //First, we'll see what the max and the min span heights are
            for (int i = 0; i < lines; ++i)
            {
                // A first pass gathers the overall vertical range, because every line must share
                // the same vertical offset.
                minY = Math.Min(mLetterQuadLines[i].Bounds.yMin, minY);
                maxY = Math.Max(mLetterQuadLines[i].Bounds.yMax, maxY);
            }
            
            offsetY = GetOffsetForJustificationY(minY, maxY);

            //Now that we've got the height data, we'll do the actual alignment
            for (int i = 0; i < lines; ++i)
            {
                FLetterQuadLine thisLine = mLetterQuadLines[i];

                if(DebugMe)
                {
                    if(thisLine.LetterQuadGroups.Count > 0)
                    {
                        if(thisLine.LetterQuadGroups[0].Quads.Count > 0)
                        {
                            thisLine.LetterQuadGroups[0].Quads[0].rect.ToString();
                        }

                    }
                }

                float offsetX = GetOffsetForJustificationX(thisLine.Bounds.width);
                min = System.Math.Min(offsetX, min);
                max = System.Math.Max(offsetX + thisLine.Bounds.width, max);
                thisLine.CalculateVectors(offsetX, offsetY, (ScaleX * mLocalScale.x));
            }

            // The text rect is the union of the justified lines, shifted vertically by the shared
            // offset.
            mTextRect.x = min;
            mTextRect.y = minY + offsetY;
            mTextRect.width = max - min;
            mTextRect.height = maxY - minY;

            mMeshIsDirty = true;

        }
        else
        {
            // With no lines the rect collapses to zero, so TextWidth and TextHeight read 0.
            mTextRect.Set(0f,0f,0f,0f);
            mMeshIsDirty = true;
        }

    }

    /// <summary>
    /// Recomputes the vertical offset from the current lines for the cursor and selection helpers,
    /// returning 0 when no lines exist.
    /// </summary>
    protected float GetOffsetForJustificationY()
    {
        if(mLetterQuadLines == null) return 0.0f;
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        for(int i=0; i<mLetterQuadLines.Count; i++) {
            minY = 
                Math.Min(mLetterQuadLines[i].Bounds.yMin, minY);
            maxY =
                Math.Max(mLetterQuadLines[i].Bounds.yMax, maxY);
        }
        return GetOffsetForJustificationY(minY, maxY);
    }

    /// <summary>
    /// Returns early on a negative start, no lines, or no list. Walking lines by
    /// GetTotalQuadCount(true), each line after the start and before the one holding the end adds a
    /// rect to its right edge; a final rect always reaches the end cursor's x.
    /// </summary>
    public void GetSelectionInfo(int startIndex, int length, ref List<Rect> rects) {
        if (startIndex<0 || mLetterQuadLines==null || rects==null) return;

        float offsetY = GetOffsetForJustificationY();
        float lineHeight = GetLineHeight();

        int endIndex = startIndex+length;
      
        Vector2 startCursor = GetCursorPosition(startIndex);
        Vector2 endCursor = GetCursorPosition(endIndex);
        Rect rect = new Rect();
        // Rect positions are cursor positions, whose y is a line's centre scaled by
        // Futile.ResourceScaleInverse.
        rect.position =  startCursor;

        bool foundStartIndex = false;

        int quadCount = 0;

        for (int i=0; i<mLetterQuadLines.Count; i++) {
            FLetterQuadLine quadLine = mLetterQuadLines[i];
            if (quadLine == null) continue;

            int quadLineQuadCount = quadLine.GetTotalQuadCount(true);
            if (quadCount+quadLineQuadCount>=startIndex) foundStartIndex = true;
            if (quadCount+quadLineQuadCount>=endIndex) break;
            quadCount += quadLineQuadCount;

            if (foundStartIndex) {
                float offsetX = GetOffsetForJustificationX(quadLine.Bounds.width);
                rect.width = (offsetX + quadLine.Bounds.width) * Futile.ResourceScaleInverse - rect.position.x;
                rect.height = lineHeight;
                rects.Add(rect);
                rect = new Rect();

                // The next rect starts at the default cursor x on the following line's centre
                // height.
                if (i!=mLetterQuadLines.Count-1){
                    FLetterQuadLine quadLine1 = mLetterQuadLines[i+1];
                
                    if (quadLine1 !=null) {
                        float newY = (quadLine1.Bounds.center.y+offsetY) * Futile.ResourceScaleInverse;
                        rect.position = new Vector2(DefaultCursorPosition.x, newY);
                    }
                }
            }
        }
        // Setting xMax keeps xMin, so when start and end lie on one line, a start x of 30 and an
        // end x of 90 give width 60.
        rect.xMax = endCursor.x;
        rect.height = lineHeight;
        rects.Add(rect);
    }

    /// <summary>
    /// A negative index or no lines gives the default cursor. The x value adds charInfo.x +
    /// xadvance for each quad before the index on its line, and y is that line's centre. An index
    /// past all quads never matches, so the default cursor is returned.
    /// </summary>
    public Vector2 GetCursorPosition(int index) {
        if (index<0 || mLetterQuadLines==null) {
            return DefaultCursorPosition;
        }

        int quadCount = 0;
        float offsetY = GetOffsetForJustificationY();

        Vector2 position = DefaultCursorPosition;
        for (int i=0; i<mLetterQuadLines.Count; i++) {
            FLetterQuadLine quadLine = mLetterQuadLines[i];
            if (quadLine == null) continue;
            
            int quadLineQuadCount = quadLine.GetTotalQuadCount(true);
            // This line contains the index once the quads counted so far plus this line's quads
            // reach it.
            if (quadCount+quadLineQuadCount>=index){
                for (int j=0; j<quadLine.LetterQuadGroups.Count; j++) {
                    FLetterQuadGroup group = quadLine.LetterQuadGroups[j];
                    if (group == null) continue;

                    for (int k=0; k<group.Quads.Count; k++) {
                        if (quadCount==index) break;
                        FCharInfo charInfo = group.Quads[k].charInfo;
                        position.x += charInfo.x+charInfo.xadvance;
                        quadCount++;
                    }

                }
                position.y = (quadLine.Bounds.center.y+offsetY) * Futile.ResourceScaleInverse;
                break;
            }
            quadCount += quadLineQuadCount;
        }

        return position;
    }

    /// <summary>
    /// Returns the tallest line's bounds height, or 0 when there are no lines; nothing is scaled
    /// here.
    /// </summary>
    public float GetLineHeight() {
        float lineHeight = 0;
        if (mLetterQuadLines == null) return lineHeight;
        for (int i=0; i<mLetterQuadLines.Count; i++) {
            FLetterQuadLine quadLine1 = mLetterQuadLines[i];
            
            if (quadLine1 == null) continue;
            if (lineHeight < quadLine1.Bounds.height) lineHeight = quadLine1.Bounds.height;
        }
        return lineHeight;
    }
    
    /// <summary>
    /// Inverse of GetCursorPosition. Each line owns a band of the tallest line's height around its
    /// centre. Within the matching band, quads are counted until the running x reaches position.x.
    /// If no band matches, the total quad count is returned.
    /// </summary>
    public int GetCursorIndex(Vector2 position) {
        if (mLetterQuadLines == null) return 0;
        
        int index = 0;
        float offsetY = GetOffsetForJustificationY();
        float lineHeight = GetLineHeight();

        Vector2 tempPos = DefaultCursorPosition;
        for (int i=0; i<mLetterQuadLines.Count; i++) {
            FLetterQuadLine quadLine = mLetterQuadLines[i];
            if (quadLine == null) continue;

            tempPos.y = (quadLine.Bounds.center.y+offsetY) * Futile.ResourceScaleInverse - lineHeight*0.5f;
            // A point at or above the top of the first band maps to index 0.
            if (i==0 && tempPos.y+lineHeight <= position.y) break;

            if (tempPos.y <= position.y && position.y <= tempPos.y+lineHeight) {

                for (int j=0; j<quadLine.LetterQuadGroups.Count; j++) {
                    FLetterQuadGroup group = quadLine.LetterQuadGroups[j];
                    if (group == null) continue;
                    for (int k=0; k<group.Quads.Count; k++) {
                        FCharInfo charInfo = group.Quads[k].charInfo;
                        tempPos.x += charInfo.x+charInfo.xadvance;

                        if (tempPos.x >= position.x) break;
                        index++;
                    }
                }
                break;
            }
            // Skipped lines add the true quad count, the same count GetCursorPosition adds.
            index += quadLine.GetTotalQuadCount(true);
        }

        return index;
    }

    /// <summary>
    /// Moves the cursor one line height up and maps the point back to an index. A result exactly
    /// one away from the input is reported as 0, as is an invalid input.
    /// </summary>
    public int TryGetCursorIndexForPrevLine(int cursorIndex)
    {
        if (cursorIndex < 0 || mLetterQuadLines == null) return 0;

        Vector2 pos = GetCursorPosition(cursorIndex);
        float lineHeight = GetLineHeight();
        
        Vector2 newPos = pos + new Vector2(0f, lineHeight);

        int newIndex = GetCursorIndex(newPos);
        if (Math.Abs((cursorIndex-newIndex)) == 1) return 0;
        
        return newIndex;
    }

    /// <summary>
    /// Same as above, but one line height down; the result is returned without the one-away check.
    /// </summary>
    public int TryGetCursorIndexForNextLine(int cursorIndex)
    {
        if (cursorIndex < 0 || mLetterQuadLines == null) return 0;

        Vector2 pos = GetCursorPosition(cursorIndex);
        float lineHeight = GetLineHeight();
        
        Vector2 newPos = pos - new Vector2(0f, lineHeight);

        int newIndex = GetCursorIndex(newPos);
        
        return newIndex;
    }
    
    protected float GetOffsetForJustificationX(float lineWidth)
    {
        float offsetX = 0;

        if (this.mJustificationX == FNode.Sides.Left) //left
        {
            offsetX = -0.5f * this.Extents.width + Mathf.Round(-lineWidth * 0);
        }
        else if (this.mJustificationX == FNode.Sides.Right) //right
        {
            offsetX = 0.5f * this.Extents.width + Mathf.Round(-lineWidth * 1);
        }
        else if (this.mJustificationX == FNode.Sides.CenterX || this.mJustificationX == FNode.Sides.Center) //center
        {
            offsetX = Mathf.Round(-lineWidth * 0.5f);
        }

        return offsetX;
    }

    /// <summary>
    /// For extents height 100, lines from -30 to 10 and a centring offset of 0: Top gives 50 − 10 =
    /// 40, Bottom gives -50 + 30 = -20, and centre gives -(-10) = 10. Any other side gives 0.
    /// </summary>
    protected float GetOffsetForJustificationY(float minY, float maxY)
    {
        float offsetY = 0;

        if (this.mJustificationY == FNode.Sides.Top) //top
        {
            offsetY = Mathf.Round(0.5f * this.Extents.height - 
                (minY + (maxY - minY) * 1) +
                1 * mBaseFont.VerticalCenteringOffset);
        }
        else if (this.mJustificationY == FNode.Sides.Bottom)//bottom
        {
            offsetY = Mathf.Round(-0.5f*this.Extents.height -
                (minY + (maxY - minY) * 0) +
                0 * mBaseFont.VerticalCenteringOffset);
        }
        else if (this.mJustificationY == FNode.Sides.CenterY || this.mJustificationY == FNode.Sides.Center)//center
        {
            offsetY = Mathf.Round(-(minY + (maxY - minY) * 0.5f) +
                0.5f * mBaseFont.VerticalCenteringOffset);
        }

        return offsetY;
    }

    //Justifications have been changed, this will update the justification properties
    public void UpdateJustification()
    {
        // Clip sizes are the extents in unscaled text units: a width of 300 with ScaleX 2 and
        // local scale 0.5 stays 300. Local positions are flagged afterwards, because the clip
        // sizes and offsets feed the layout.
        mDoesJustificationNeedUpdate = false;
        Rect area = Extents;

        if (mClipX)
        {
            mTextParams.ClipWidth = (1.0f / (this.ScaleX*mLocalScale.x)) * area.width;
        }

        if (mClipY)
        {
            mTextParams.ClipHeight = (1.0f / (this.ScaleY*mLocalScale.y)) * area.height;
        }

        mDoesLocalPositionNeedUpdate = true;

        // The default cursor is placed using a virtual line from -PointSize to 0 and one unit
        // wide. For a centred label at 20 points with a centring offset of 0, offsetY is 10 and
        // offsetX rounds to 0, giving ((0 + 1) × ResourceScaleInverse, 0).
        float minY = -PointSize;
        float maxY = 0;

        float offsetY = GetOffsetForJustificationY(minY, maxY);

        float offsetX = GetOffsetForJustificationX(1f);

        mDefaultCursorPosition = new Vector2((offsetX + 1) * Futile.ResourceScaleInverse, (-PointSize * 0.5f + offsetY) * Futile.ResourceScaleInverse);
    }

    /// <summary>
    /// Order matters: text flags are collected, dynamic glyphs are requested, quads are built, and
    /// only then are justification and local positions updated, because those depend on the new
    /// line bounds.
    /// </summary>
    public override void RedrawPrep(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        //Figure out if this label needs invalidation for this pass
        if (mInValidationCounter > 0)
        {
            bool debugMe = DebugMe;
            // Each pass while the counter is positive forces a text rebuild, so one Invalidate
            // rebuilds the text on several consecutive passes.
            mInValidationCounter--;
            mDoesTextNeedUpdate = true;
        }

        if(aTuneVisualAdjustments != aTuneVisualAdjustmentsLast)
        {
            aTuneVisualAdjustmentsLast = aTuneVisualAdjustments;
            mDoesTextNeedUpdate = true;
        }

        // A font failure in the last build is retried here once, now using the fallback chosen by
        // ProcessFontFailure.
        if(mFailureToGetChar)
        {
            var par = this.Parent;
            mDoesTextNeedUpdate = true;
            mFailureToGetChar = false;
        }

        if (mShader == null)
        {
            UpdateShader();
        }

        if (mDoesTextNeedUpdate || FStage.HackDirtyQuads)
        {
            if (this.Font != null)
            {
                if (Font.mIsDynamic)
                {
                    // Dynamic fonts must have the characters in their texture at the current size
                    // and style before FTextBuilder asks for glyph data.
                    Font.WrappedRequestCharactersInTexture(this.Text, mDynamicFontSize, mDynamicFontStyle);
                }
            }

            CreateTextQuads();
            mMeshIsDirty = true;
        }

        // Conditions when we know that the root motion's transform wouldn't be noted
        if (!(shouldForceDirty & wasMatrixDirty) || !UseRootMotion)
        {
            // Forced or alpha dirtiness marks the mesh dirty unless root motion is on and the
            // matrix changed during a forced pass.
            if (shouldForceDirty || wasAlphaDirty)
            {
                mMeshIsDirty = true;
            }
        }

        if (wasMatrixDirty)
        {
            // With root motion a moved matrix only updates the root position; without it the whole
            // mesh must be written again.
            if (UseRootMotion)
            {
                RootPositionDirty = true;
            }
            else
            {
                mMeshIsDirty = true;
            }
        }

        if (mDoesJustificationNeedUpdate) UpdateJustification(); //do this after all the space is calculated
        if (mDoesLocalPositionNeedUpdate) UpdateLocalPosition();
    }

    /// <summary>
    /// Decides whether to write the layers again or just re-register them with the camera, then
    /// pushes any root motion changes to every layer this label used.
    /// </summary>
    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if (wasMatrixDirty)
        {
            if (UseRootMotion)
            {
                RootPositionDirty = true;
            }
            else
            {
                mMeshIsDirty = true;
            }
        }

        //Root motion does not require an invalidation because whatever it modifies is just
        // traveling as a Data part of the buffer
        Vector3 rootMotionThisFrame = CalcRootPosition();

        // Attempt to test if we're dirty
        if (UseRootMotion)
        {
            // A layer shared by more than one tracking entry is written again when its root
            // position differs from this frame's. Every layer is stamped with the current render
            // counter.
            if (mLastRenderLayers != null && mLastRenderLayers.Count > 0 && mLastRenderLayers[0] != null)
            {
                for (int i = 0; i < mLastRenderLayers.Count; i++)
                {
                    if (mLastRenderLayers[i] != null)
                    {
                        int currentFCount = Futile.RenderCounter;

                        if (mLastRenderLayers[i].mRenderLayerTracking.Count > 1)
                        {
                            // Check to see if the root motion changed (which would indicate a dirty mesh)
                            if (mLastRenderLayers[i].RootMotionPosition != rootMotionThisFrame)
                            {
                                mMeshIsDirty = true;
                            }
                        }

                        mLastRenderLayers[i].LastFrameAccessed = currentFCount;
                    }
                }
            }
        }

        // We check here because sometimes we won't know that we're dirty otherwise
        if (mConcatenatedAlpha != mLastConcatAlpha)
        {
            mMeshIsDirty = true;
        }

        // Check our layer list, if it's empty, we MUST be dirty
        if (mRenderLayerTracking != null && mRenderLayerTracking.Count == 0) { mRenderLayerDirty = true; }

        mLastRootMotionPosition = rootMotionThisFrame;

        // Writes the layers again when the mesh is dirty, when tracking is empty, or when the
        // first last-used layer reports it needs a re-render.
        if (mMeshIsDirty || mRenderLayerDirty
         || (mLastRenderLayers != null && mLastRenderLayers.Count > 0 && mLastRenderLayers[0].NeedsRerender()))
        {
            mRenderLayerDirty = false;

            if (UseRootMotion)
            {
                RootPositionDirty = true;
                // The root position is recomputed so the offsets baked during populate match this
                // frame.
                rootMotionThisFrame = CalcRootPosition();
            }

            //Only populate the mesh if it's dirty
            PopulateRenderLayer();

            RootInitialPosSet = true;
            // Resetting the stored matrix to identity makes the check below push the current root
            // translation, scale and rotation to the new layers.
            RootMotionUpdateFMatrix.Identity();

            if (UseRootMotion)
            {
                for (int i = 0; i < mLastRenderLayers.Count; i++) { mLastRenderLayers[i].UpdateLayerMeshIfNeeded(); }
            }
        }
        else
        {
            //If the mesh isn't dirty, we still need to register it for rendering with the stage
            for (int i = 0; i < mLastRenderLayers.Count; ++i)
            {
                // A clean mesh still has to be registered with the camera for this frame.
                mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayers[i]);
            }
        }

        // Root Motion calculation get injected at the end
        if (UseRootMotion && RootInitialPosSet && mLastRenderLayers.Count > 0)
        {
            // Only changed parts are pushed: translation through SetRootPosition, and scale plus
            // rotation (radians turned into degrees) through the scale and rotation setters. A
            // clone is stored for the next comparison.
            FMatrix thisFrameRootMotionResult = GetMatrixForRootMotion();
            bool wasRootDirty = false;

            rootMotionThisFrame = CalcRootPosition();

            //Check to see if the result has even changed
            if (!RootMotionUpdateFMatrix.SameTranslation(thisFrameRootMotionResult))
            {
                for (int i = 0; i < mLastRenderLayers.Count; i++)
                {
                    mLastRenderLayers[i].SetRootPosition(rootMotionThisFrame);
                }

                wasRootDirty = true;
            }

            if (!RootMotionUpdateFMatrix.SameScaleRotation(thisFrameRootMotionResult))
            {
                Vector3 rootScale = CalcRootScale();
                float rootRotation = CalcRootRotation();
                if (rootRotation != 0) { rootRotation = Mathf.Rad2Deg*rootRotation; }

                for (int i = 0; i < mLastRenderLayers.Count; i++)
                {
                    FRenderLayer layer = mLastRenderLayers[i];

                    layer.SetRootScale(rootScale);

                    layer.SetRootRotation(rootRotation);
                }

                wasRootDirty = true;
            }

            if (wasRootDirty)
            {
                RootMotionUpdateFMatrix = thisFrameRootMotionResult.Clone();
            }

            RootPositionDirty = false;
        }

        mLastRootMotionPosition = rootMotionThisFrame;
    }

    protected override GameObject Make3DInternal(F3DTracker tracker)
    {
        // Runs the normal populate with the 3D flag set, so layers come from Get3DFacetRenderLayer
        // into tempRenderLayers. Each one is baked into a mesh on its own object and handed to the
        // tracker; the method returns null.
        RecycleCounter = 0;
        tempRenderLayers.Clear();
        mLabelMaking3D = true;
        PopulateRenderLayer();
        // The flag must be cleared right away, or the next 2D populate would write into 3D facet
        // layers.
        mLabelMaking3D = false; //We're done, and don't want to disrupt a following 2D render step
        
        for (int i = 0; i < tempRenderLayers.Count; ++i)
        {
            FRenderLayerSpriteAtlas atlasLayer = tempRenderLayers[i];

            GameObject thisGO = atlasLayer.GetRenderGO();
            atlasLayer.BakeMesh3D();
            FUtil.GetOrCreateComponent<MeshFilter>(thisGO).mesh = atlasLayer.GetMesh();
            thisGO.SetActive(true);

            tracker.AddRenderLayer(thisGO, atlasLayer);
        }

        return null;
    }

    public override void PopulateRenderLayer()
    { 
        // Empty text detaches the label from every previously used layer; a layer left with no
        // bound nodes is released to the renderer.
        if (string.IsNullOrEmpty(mRawText))
        {
            prevLayers.Clear();
            prevLayers.AddRange(mLastRenderLayers);
            //We need to clear this out so we're not holding on to layers we don't need anymore
            mLastRenderLayers.Clear();
            ClearRenderLayerTracking(false); //clear out old layer and facet associations

            //remove us from each Layers Bound list, as we aren't using any of these layers anymore
            for (int i = 0; i < prevLayers.Count; i++)
            {
                LabelBookKeepingPostPass(prevLayers[i]);
            }
        }

        // Nothing is written while off stage, with no facets, or without a font element.
        if (!mOnStage || mTotalNumberOfFacetsNeeded <= 0 || mBaseFont == null || mBaseFont.element == null)
        {
            return;
        }

        FFutilePerfCounters.FLabel_PRLI++;

        if (FConfigCore.LabelGeomCache)
        {
            // Cache path: a dirty cache is cleared by UpdateGeomCache, then PopulateFromGeomCache
            // writes whatever entries remain.
            if (mGeomCache.IsDirty) { UpdateGeomCache(); }
            PopulateFromGeomCache();
        }
        else
        {
            PopulateRenderLayerDirect();
        }

        // Stored so RedrawInternal can detect alpha changes that nothing else flags.
        mLastConcatAlpha = mConcatenatedAlpha;

        base.PopulateRenderLayer();
    }

    /// <summary>
    /// Scratch list of last pass's layers. Each reused layer is removed, and those left are unbound
    /// afterwards in LabelBookKeepingPostPass.
    /// </summary>
    List<FRenderLayer> prevLayers = new List<FRenderLayer>();
    protected void PopulateRenderLayerDirect()
    {   
        // Scales the font offsets for the current size: at 24 points the factor is 0.5, so an x
        // adjustment of 12 becomes 12 / 48 × 0.5 = 0.125 units.
        float pointSizeDiscrepancyScale = PointSize / 48.0f;

        Vector2 fontOffset = Vector2.zero;
        float aTuneScale = 1.0f;
        float outlineScale = 1.0f;

        // If we don't have a font, there's no point in continuing
        if(this.Font == null || prevLayers == null || mLastRenderLayers == null)
        {
            if(mLastRenderLayers != null && mRenderLayerTracking != null)
            {
                 //We need to clear this out so we're not holding on to layers we don't need anymore
                mLastRenderLayers.Clear();
                ClearRenderLayerTracking(false); //clear out old layer and facet associations
            }
            return;
        }

        Vector4 usedVars;
        // A size-specific adjustment is used if the font has one, otherwise the font default. A
        // nonzero aTuneVisualAdjustments overrides it; when its w is ≤ 0, it is first overwritten
        // with the font's values, which RedrawPrep then sees as a change.
        if(Font.mIsDynamic)
        {
            if(!Font.TryGetVisualAdjustmentsBySize(PointSize, out usedVars))
            {
                usedVars = Font.mDynamicOffsetAdjustment;
            }

            if(aTuneVisualAdjustments != new Vector4(0,0,0,0))
            {
                if(aTuneVisualAdjustments.w <= 0)
                {
                    aTuneVisualAdjustments = usedVars;
                }

                usedVars = aTuneVisualAdjustments;
            }

            aTuneScale = usedVars.z;
            outlineScale = usedVars.w;
            fontOffset = new Vector2((usedVars.x * (1.0f / 48.0f)), (usedVars.y * (1.0f / 48.0f)));
              

            fontOffset *= pointSizeDiscrepancyScale;
          
        }

        // We need to clear this out so we're not holding on to layers we don't need anymore
        prevLayers.Clear();
        // Last pass's layers move to prevLayers and tracking is cleared before any new layer is
        // requested, so reused layers can be told apart from abandoned ones.
        prevLayers.AddRange(mLastRenderLayers);
        mLastRenderLayers.Clear();
        ClearRenderLayerTracking(false); //clear out old layer and facet associations

        if (!mOnStage || mTotalNumberOfFacetsNeeded <= 0 || mBaseFont == null || mBaseFont.element == null)
        {
            return;
        }

        mMeshIsDirty = false; 
        
        Vector4 additiveTintColor = (Vector4)this.ConcatenatedAdditiveTintColor;

        // The parent's concatenated color has its alpha multiplied by this label's alpha. Without
        // a parent, the color is white with that alpha.
        Color combinedColor = 
            mParent != null ?
            mParent.ConcatenatedColor.CloneWithMultipliedAlpha(mConcatenatedAlpha) : 
            new Color(1f, 1f, 1f, mConcatenatedAlpha);

        // Every corner of an outlined glyph is pushed diagonally outward by this amount: z = 1 and
        // w = 2 give 6 units on each axis.
        float fakeOutlineOffset = (3 * aTuneScale * outlineScale);
        Vector3 topLeftFakeOutline = new Vector3(-fakeOutlineOffset, fakeOutlineOffset);
        Vector3 topRightFakeOutline = new Vector3(fakeOutlineOffset, fakeOutlineOffset);
        Vector3 bottomRightFakeOutline = new Vector3(fakeOutlineOffset, -fakeOutlineOffset);
        Vector3 bottomLeftFakeOutline = new Vector3(-fakeOutlineOffset, -fakeOutlineOffset);

        // NOTE: This is for the Root motion stuff
        Vector3 rootCenteringOffset = Vector3.zero;
        // With root motion, a centring offset is added to every vertex, and the initial scale and
        // rotation are baked into each layer and remembered on the node.
        Vector2 rootInitialScale = Vector2.one;
        float rootInitialRotation = 0f;

        if (UseRootMotion)
        {
            rootCenteringOffset = GetRootCenteringOffset();
            rootInitialScale = GetRootInitialScale();
            rootInitialRotation = GetRootInitialRotation();

            RootMotionLastRenderCentering = rootCenteringOffset;
            RootMotionLastRenderScale = rootInitialScale;
            RootMotionBakedRotation = rootInitialRotation;
        }

        int lineCount = GetQuadLineCount();
        
        for (int i = 0; i < lineCount; ++i)
        {
            FLetterQuadLine letterLine = mLetterQuadLines[i];

            if (letterLine == null) { return; }

            // Each letter group gets its own layer, chosen by the group's atlas and shader.
            for (int index = 0; index < letterLine.LetterQuadGroups.Count; ++index)
            {
                FLetterQuadGroup letterGroup = letterLine.LetterQuadGroups[index];
                List<FLetterQuad> quadGroup = letterGroup.Quads;

                if (letterGroup == null || quadGroup == null) { return; }

                int quadChunkCount = quadGroup.Count;

                if (quadChunkCount > 0)
                {
                    Color combinedLetterColor = combinedColor * (Color)letterGroup.Color;
                    FRenderLayerSpriteAtlas atlasLayer;

                    if (!mLabelMaking3D)
                    {
                        // Stage path: a layer sized for the group is reused or created, kept out
                        // of prevLayers, bound to this label, and tracked from its current vertex
                        // and index counts with 2 triangles and 4 vertices per quad.
                        mStage.Renderer.GetRenderLayerSpriteAtlas(out atlasLayer, NoRenderLayerSharing, letterGroup.Atlas, letterGroup.Shader, quadChunkCount, mIsDynamic, mShouldSortByZ, UseRootMotion, mLastRootMotionPosition);

                        mLastRenderLayers.UniqueAdd(atlasLayer);
                        prevLayers.Remove(atlasLayer);

                        LabelBookKeepingPrePass(atlasLayer);
                        NewRLTracking(atlasLayer, atlasLayer.vertices.Count, atlasLayer.indexCount, quadChunkCount * 2, quadChunkCount * 4);
                    }
                    else
                    {
                        // 3D path: layers come from the recycle list, indexed by a counter that
                        // advances per group.
                        mStage.Renderer.Get3DFacetRenderLayer(out atlasLayer, letterGroup.Atlas, letterGroup.Shader, quadChunkCount, mIsDynamic, RecycleRef, RecycleCounter);
                        RecycleCounter++;
                        tempRenderLayers.UniqueAdd(atlasLayer);
                    }

                    //set our root motion properties
                    if (UseRootMotion)
                    {
                        atlasLayer.SetBakedOffsets(rootCenteringOffset, rootInitialScale, rootInitialRotation);
                        atlasLayer.TempClearRootPosition();
                    }

                    //Store current vertex count before we add extra verts
                    int origVerticiesCount = atlasLayer.vertices.Count;

                    // Shadow and outline colors come from the font. They are logged on the layer
                    // and set on its shared material; a layer without a material ends the
                    // populate.
                    atlasLayer.LogMaterialValue("_ShadowColor", this.Font.ShadowColor);
                    atlasLayer.LogMaterialValue("_OutlineColor", this.Font.OutlineColor);

                    Material mat = atlasLayer.GetSharedMaterial();
                    if (mat != null)
                    {
                        mat.SetColor("_ShadowColor", Font.ShadowColor);
                        mat.SetColor("_OutlineColor", Font.OutlineColor);
                        atlasLayer.HackSharedTexture(); // NOTE: This is what sets the texture and assures they all use the same texture for batching!
                    }
                    else
                    {
                        return;
                    }

                    List<Vector3> vertices = atlasLayer.vertices;
                    List<Vector2> uvs = atlasLayer.uvs;
                    List<Color> colors = atlasLayer.colors;
                    List<Vector4> colors2 = atlasLayer.colors2;
                    List<Vector2> uvs2 = atlasLayer.uv2;
                    List<Vector2> uvs3 = atlasLayer.uv3;
                    List<Vector4> uvs4 = atlasLayer.uv4;
                    
                    if(mIsDynamic)
                    {
                        if(vertices == null || uvs2 == null || uvs3 == null || uvs4 == null) { return; }
                    }

                    for (int q = 0; q < quadChunkCount; q++)
                    {
                        FLetterQuad quad = quadGroup[q];

                        if (quad == null || quad.charInfo == null) { return; }

                        Vector2 fontVertOffset = Vector2.zero;
                        fontVertOffset = new Vector2(fontOffset.x, fontOffset.y);

                        //Dynamic text glyphs are written below as outlined quads instead
                        bool skipOffset = false;
                        // Dynamic non-image glyphs skip the plain quad and get only the expanded
                        // outline quad. Either way, every letter adds exactly 4 vertices, 4 uvs
                        // and 4 colors in the order top-left, top-right, bottom-right,
                        // bottom-left.
                        if(mIsDynamic)
                        {
                            if(!quad.IsImage)
                            {
                                skipOffset = true;
                            }
                        }

                        FMatrix quadMatrix = mLocalConcatenatedMatrix;

                        if(quad.rotation != 0)
                        {
                            // The shared matrix is cloned first, so rotating one letter does not
                            // rotate the letters after it.
                            quadMatrix = quadMatrix.Clone();
                            FMatrix cachedQuadRotationMatrix = new FMatrix();

                            // This defines our center
                            Vector2 cachedQuadRotationCenter = 0.5f * (quad.bottomLeft + quad.bottomRight); // Because it spins around the center
                            cachedQuadRotationCenter.y += quad.charInfo.offsetY;                            // Factor in the Y offset for centering
                            
                            // Move our pivot point to the center of the char
                            cachedQuadRotationMatrix.Translate(-cachedQuadRotationCenter);                  // Move the quad to it's center
                            cachedQuadRotationMatrix.Rotate(quad.rotation);
                            cachedQuadRotationMatrix.Translate(cachedQuadRotationCenter);                   // Move the quad back to its original spot 
                            
                            quadMatrix.ConcatOther(cachedQuadRotationMatrix);
                        }

                        if (skipOffset == false)
                        {
                            //Modify and add 4 vertices
                            vertices.Add(rootCenteringOffset + quadMatrix.GetVector3FromLocalVector2(quad.topLeft + fontVertOffset, 0f));
                            vertices.Add(rootCenteringOffset + quadMatrix.GetVector3FromLocalVector2(quad.topRight + fontVertOffset, 0.0f));
                            vertices.Add(rootCenteringOffset + quadMatrix.GetVector3FromLocalVector2(quad.bottomRight + fontVertOffset, 0.0f));
                            vertices.Add(rootCenteringOffset + quadMatrix.GetVector3FromLocalVector2(quad.bottomLeft + fontVertOffset, 0.0f));

                            uvs.Add(quad.uvTopLeft);
                            uvs.Add(quad.uvTopRight);
                            uvs.Add(quad.uvBottomRight);
                            uvs.Add(quad.uvBottomLeft);
                        }
                        //Add Colors
                        colors.Add(combinedLetterColor);
                        colors.Add(combinedLetterColor);
                        colors.Add(combinedLetterColor);
                        colors.Add(combinedLetterColor);

                        //Add Colors 2
                        colors2.Add(additiveTintColor);
                        colors2.Add(additiveTintColor);
                        colors2.Add(additiveTintColor);
                        colors2.Add(additiveTintColor);

                        if (skipOffset)
                        {
                            //Text
                            //Create the important arrays
                            float ds = 0.0009f;
                            // The glyph's uv box is padded by ds. A uv width of 0.04 gives ds =
                            // 0.0009 × 0.04 × 12.5 = 0.00045; uv2 holds the padded minimum corner
                            // and uv3 the padded maximum corner on all four vertices.
                            float dw = Mathf.Max(quad.uvTopLeft.x, quad.uvBottomRight.x) - Mathf.Min(quad.uvTopLeft.x, quad.uvBottomRight.x);
                            ds *= dw * 12.5f;
                            Vector2 distanceField = new Vector2(Mathf.Min(quad.uvTopLeft.x, quad.uvBottomRight.x) - ds, Mathf.Min(quad.uvTopLeft.y, quad.uvBottomRight.y) - ds);
                            Vector2 distanceField2 = new Vector2(Mathf.Max(quad.uvTopLeft.x, quad.uvBottomRight.x) + ds, Mathf.Max(quad.uvTopLeft.y, quad.uvBottomRight.y) + ds);

                            uvs2.Add(distanceField);
                            uvs2.Add(distanceField);
                            uvs2.Add(distanceField);
                            uvs2.Add(distanceField);

                            uvs3.Add(distanceField2);
                            uvs3.Add(distanceField2);
                            uvs3.Add(distanceField2);
                            uvs3.Add(distanceField2);

                            Vector4 sharpnessValue = Vector4.zero;
                            //Text Attempt 2
                            Vector2 du = quad.uvTopLeft - quad.uvTopRight;
                            Vector2 du2 = quad.uvTopRight - quad.uvBottomRight;
                            du.Normalize();
                            du2.Normalize();
                            sharpnessValue.x = du.x;
                            sharpnessValue.y = du.y;
                            sharpnessValue.z = du2.x;
                            sharpnessValue.w = du2.y;

                            //Fake Outline
                            vertices.Add(rootCenteringOffset + quadMatrix.GetVector3FromLocalVector2(quad.topLeft + fontVertOffset + (Vector2)topLeftFakeOutline, 0f));
                            vertices.Add(rootCenteringOffset + quadMatrix.GetVector3FromLocalVector2(quad.topRight + fontVertOffset + (Vector2)topRightFakeOutline, 0.0f));
                            vertices.Add(rootCenteringOffset + quadMatrix.GetVector3FromLocalVector2(quad.bottomRight + fontVertOffset + (Vector2)bottomRightFakeOutline, 0.0f));
                            vertices.Add(rootCenteringOffset + quadMatrix.GetVector3FromLocalVector2(quad.bottomLeft + fontVertOffset + (Vector2)bottomLeftFakeOutline, 0.0f));

                            //Fake Outline
                            float widths = quad.topRight.x - quad.topLeft.x;
                            float heights = quad.topRight.y - quad.bottomLeft.y;

                            //Calculate sizeRatio of the quad's scaling in relation to its face dimensions

                            float xRatio = 1.0f;
                            if(widths != 0)
                            {
                                xRatio = (quad.uvTopRight.x - quad.uvTopLeft.x) / widths;
                            }

                            float yRatio = 1.0f;
                            if(heights != 0)
                            {
                                yRatio = (quad.uvTopRight.y - quad.uvBottomLeft.y) / heights;
                            }

                            //NOTE: The important part of this routine is that it calculates the YFlipDelta, and applies a distortion to the UV
                            //      making the quad resize properly when the UV is downsized by something.
                            float YFlipDelta = Mathf.Sign(quad.uvTopRight.y - quad.uvTopLeft.y);
                            // yRatio2 adjusts the uv y push so it matches the x push. With 0.04 uv
                            // over 20 units and 0.05 uv over 25 units, both ratios are 0.002 and
                            // yRatio2 is 1. When the top edge's uv y falls from left to right, the
                            // ratios pair uv y with width and uv x with height.
                            float yRatio2 = 1.0f;
                            if(xRatio > 0)
                            {
                                yRatio2 = Mathf.Abs(yRatio / xRatio);
                            }

                            if(YFlipDelta == -1.0f && widths != 0 && heights != 0)
                            {
                                yRatio = Mathf.Abs(quad.uvTopRight.y - quad.uvTopLeft.y) / widths;
                                xRatio = Mathf.Abs(quad.uvTopRight.x - quad.uvBottomRight.x) / heights;

                                if(yRatio > 0 && xRatio > 0)
                                {
                                    yRatio2 = Mathf.Abs(yRatio / xRatio);
                                }
                            }

                            // The edge directions are divided by the glyph's DynamicScaleMult when
                            // it is nonzero, then scaled by the font's outline multiplier and
                            // outlineScale.
                            if (quad.charInfo.DynamicScaleMult != 0.0f)
                            {
                                sharpnessValue *= 1.0f / quad.charInfo.DynamicScaleMult;
                            }
                            sharpnessValue *= quad.charInfo.mFont.mOutlineMult * outlineScale;
                            uvs4.Add(sharpnessValue);
                            uvs4.Add(sharpnessValue);
                            uvs4.Add(sharpnessValue);
                            uvs4.Add(sharpnessValue);
                            //Fake Outline
                            Vector2 uvCenter = (quad.uvTopLeft + quad.uvTopRight + quad.uvBottomRight + quad.uvBottomLeft) * 0.25f;
                             
                            // Each uv corner moves away from the uv centre by the outline offset
                            // converted to uv units. With an offset of 6 and xRatio 0.002, x moves
                            // 0.012 and y moves 0.012 × yRatio2, matching the vertices' 6-unit
                            // growth.
                            Vector2 orderUVRelCenter = quad.uvTopLeft - uvCenter;
                            orderUVRelCenter.x = Mathf.Sign(orderUVRelCenter.x);
                            orderUVRelCenter.y = Mathf.Sign(orderUVRelCenter.y) * yRatio2;

                            uvs.Add(quad.uvTopLeft + orderUVRelCenter * fakeOutlineOffset * xRatio);

                            orderUVRelCenter = quad.uvTopRight - uvCenter;
                            orderUVRelCenter.x = Mathf.Sign(orderUVRelCenter.x);
                            orderUVRelCenter.y = Mathf.Sign(orderUVRelCenter.y) * yRatio2;

                            uvs.Add(quad.uvTopRight + orderUVRelCenter * fakeOutlineOffset * xRatio);
                            orderUVRelCenter = quad.uvBottomRight - uvCenter;
                            orderUVRelCenter.x = Mathf.Sign(orderUVRelCenter.x);
                            orderUVRelCenter.y = Mathf.Sign(orderUVRelCenter.y) * yRatio2;
                            uvs.Add(quad.uvBottomRight + orderUVRelCenter * fakeOutlineOffset * xRatio);

                            orderUVRelCenter = quad.uvBottomLeft - uvCenter;
                            orderUVRelCenter.x = Mathf.Sign(orderUVRelCenter.x);
                            orderUVRelCenter.y = Mathf.Sign(orderUVRelCenter.y) * yRatio2;
                            uvs.Add(quad.uvBottomLeft + orderUVRelCenter * fakeOutlineOffset * xRatio);
                        }
                    }
                    
                    // Indices are built from the vertices added since origVerticiesCount, and the
                    // layer's mesh is flagged for upload.
                    atlasLayer.AddSimpleQuadList(origVerticiesCount);
                    atlasLayer.SetLayerMeshDirty();
                }
            }
        }

        // Layers still in prevLayers were not reused this pass, so the label is unbound from them
        // and any layer left with no labels is released.
        base.PopulateRenderLayer();

        // Remove previous layers from layerBinding if we didn't reuse it
        for (int i = 0; i < prevLayers.Count; i++)
        {
            LabelBookKeepingPostPass(prevLayers[i]);
        }
    }

    /// <summary>
    /// Writes cached geometry per (atlas, shader) entry. Cached vertices are in local space and go
    /// through the local matrix plus the root offset, while uvs, colors and extra channels are
    /// copied as they are.
    /// </summary>
    protected void PopulateFromGeomCache()
    {
        mMeshIsDirty = false;

        // We need to clear this out so we're not holding on to layers we don't need anymore
        prevLayers.Clear();
        prevLayers.AddRange(mLastRenderLayers);
        mLastRenderLayers.Clear();
        ClearRenderLayerTracking(false); //clear out old layer and facet associations

        Vector3 rootOffsetBakedIn = Vector3.zero;

        if (UseRootMotion)
        {
            rootOffsetBakedIn = GetRootCenteringOffset();
        }

        foreach (KeyValuePair<FTuple<FAtlas, FShader>, FLabelGeomCacheEntry> entry in mGeomCache.Entries)
        {
            FAtlas atlas = entry.Key.Item1;
            FShader shader = entry.Key.Item2;
            FLabelGeomCacheEntry geomCacheEntry = entry.Value;

            //we have to render one FLetterQuad after the other in an unbroken line
            FRenderLayerSpriteAtlas atlasLayer;

            // Cached vertices come four per quad, so the quad count is the vertex count divided by
            // 4.
            int quadCount = geomCacheEntry.Vertices.Count/4;

            if (!mLabelMaking3D)
            {
                mStage.Renderer.GetRenderLayerSpriteAtlas(out atlasLayer, NoRenderLayerSharing, atlas, shader, quadCount, mIsDynamic, mShouldSortByZ, UseRootMotion, mLastRootMotionPosition);

                mLastRenderLayers.UniqueAdd(atlasLayer);
                prevLayers.Remove(atlasLayer);

                LabelBookKeepingPrePass(atlasLayer);
                NewRLTracking(atlasLayer, atlasLayer.vertices.Count, atlasLayer.indexCount, quadCount * 2, quadCount * 4);
            }
            else
            {
                mStage.Renderer.Get3DFacetRenderLayer(out atlasLayer, atlas, shader, quadCount, mIsDynamic, RecycleRef, RecycleCounter);

                tempRenderLayers.UniqueAdd(atlasLayer);
            }

            //Store current vertex count before we add extra verts
            int origVerticiesCount = atlasLayer.vertices.Count;

            atlasLayer.LogMaterialValue("_ShadowColor", this.Font.ShadowColor);
            atlasLayer.LogMaterialValue("_OutlineColor", this.Font.OutlineColor);

            Material mat = atlasLayer.GetSharedMaterial();
            mat.SetColor("_ShadowColor", this.Font.ShadowColor);
            mat.SetColor("_OutlineColor", this.Font.OutlineColor);

            atlasLayer.HackSharedTexture();

            List<Vector3> vertices = atlasLayer.vertices;
            List<Vector2> uvs = atlasLayer.uvs;
            List<Color> colors = atlasLayer.colors;
            List<Vector4> colors2 = atlasLayer.colors2;
            List<Vector2> uvs2 = atlasLayer.uv2;
            List<Vector2> uvs3 = atlasLayer.uv3;
            List<Vector4> uvs4 = atlasLayer.uv4;

            FMatrix localMat = mLocalConcatenatedMatrix;

            for (int i = 0; i < geomCacheEntry.Vertices.Count; i++)
            {
                vertices.Add(rootOffsetBakedIn + localMat.GetVector3FromLocalVector2((Vector2)geomCacheEntry.Vertices[i], 0f));
            }

            uvs.AddRange(geomCacheEntry.UVs);
            colors.AddRange(geomCacheEntry.Colors);
            colors2.AddRange(geomCacheEntry.Colors2);
            uvs2.AddRange(geomCacheEntry.UV2);
            uvs3.AddRange(geomCacheEntry.UV3);
            uvs4.AddRange(geomCacheEntry.UV4);

            atlasLayer.AddSimpleQuadList(origVerticiesCount);
        }

        // Remove previous layers from layerBinding if we didn't reuse it
        for (int i = 0; i < prevLayers.Count; i++)
        {
            LabelBookKeepingPostPass(prevLayers[i]);
        }
    }

    /// <summary>
    /// Binds the label to a layer once; repeated calls in one pass add nothing.
    /// </summary>
    protected void LabelBookKeepingPrePass(FRenderLayer layer)
    {
        //This takes care of the book keeping necessary to track labels in layers
        if (!layer.mBoundNodes.Contains(this))
        {
            layer.mBoundNodes.Add(this);
        }
    }

    /// <summary>
    /// The last label to leave a layer releases it to the renderer.
    /// </summary>
    protected void LabelBookKeepingPostPass(FRenderLayer layer)
    {
        //Before we remove this label as a contributor, we need to go through this layers bound nodes
        // and see if this is the last label for it

        layer.mBoundNodes.Remove(this);

        if (layer.mBoundNodes.Count == 0)
        {
            mStage.Renderer.ReleaseLiveLayer(layer, false, false);
        }
    }

    protected void UpdateGeomCache()
    {
        // Empties the cache and clears the mesh flag; PopulateFromGeomCache then iterates whatever
        // entries the cache holds.
        mMeshIsDirty = false; 

        mGeomCache.Clear();
    }

    public override void SelfResizeExtents()
    {
        // Runs only when constraints produced new extents. Shrink mode restores the desired size
        // and reopens expansion so the fit loop adapts to the new area; the label is then centred
        // in it.
        if (HasConstraints() && CalculateExtents())
        {
            //If this is true, relying on label shrinking to fit, we need to reconfigure the easing requests based off the amount we
            // expanded out
            if (mShrinkToFitContainer)
            {
                SetPointSize(mDesiredPtSize);
                mTryExpand = true;
            }
            
            Rect area = GetExtentsForSelfResizeOverload();
            Position = area.center;                      
        }
    }

    public void Justify(FNode.Sides jx, FNode.Sides jy = FNode.Sides.CenterY)
    {
        // Both setters only flag justification, so the change applies on the next RedrawPrep.
        JustificationX = jx;
        JustificationY = jy;
    }

    public void ClipAndWrap(bool v)
    {
        this.ClipX = v;
        this.ClipY = v;
        this.Wrap = v;
        // The setters invalidate only on change, so this call forces a rebuild even when all three
        // values were already v.
        Invalidate();
    }

    protected bool CanIncPointSize(out float newPointSize)
    {
        newPointSize = -1f;

        float pointSize = PointSize;

        // Growth stops within 0.1 of the desired size.
        if (pointSize >= mDesiredPtSize - 0.1f)
        {
            return false;
        }

        if (mClampToFontPointSize)
        {
            // Clamped: the next larger size of the style must exceed the current one and not
            // exceed the desired size. At 18 with sizes 12, 18 and 24 and a desired size of 24,
            // the step goes to 24.
            int currentIndex = Mathf.RoundToInt(pointSize);

            int nextIndex = Futile.AtlasManager.GetNextLargerPointSize(mFontStyleName, currentIndex);

            if (nextIndex < 0 || nextIndex <= currentIndex || nextIndex >= mDesiredPtSize + FMath.Epsilon){ return false; }

            newPointSize = nextIndex;
        }
        else
        {
            // Unclamped: steps of 2 capped at the desired size, so 19 with a desired size of 24
            // goes 21, 23, 24.
            float nextValidPointSize = Mathf.Min(pointSize + cPointSizeIncrement, mDesiredPtSize);

            if (nextValidPointSize < 0f || nextValidPointSize <= pointSize || nextValidPointSize >= mDesiredPtSize + FMath.Epsilon){ return false; }

            newPointSize = nextValidPointSize;
        }

        return true;
    }

    private void LogClampingWarning(int inputSize, int clampedSize)
    {
        // Picks a name for the node: its debug name, then the parent's debug name, then the
        // parent's type name, else "unknown".
        string nodeName = this.DebugName;
        if(!FCoreUtil.Valid(nodeName))
        {
            if(this.Parent != null)
            {
                nodeName = "parent:" + this.Parent.DebugName;
                if (!FCoreUtil.Valid(nodeName))
                {
                    nodeName = "parentType:" + this.Parent.GetType().Name;
                }
            }
        }

        if(!FCoreUtil.Valid(nodeName))
        {
            nodeName = "unknown";
        }
    }

    /// <summary>
    /// Clamp the passed font size (in pts) to an actual generated font, in this case, a dynamic font.
    /// This assumes the clamp check system is enabled, and will choose the next closest font size BELOW the requested inputSize.
    /// </summary>
    protected int ClampDynamicFontSize(int inputSize)
    {
        int clampedPointSize = inputSize;

        // Above hi table range
        if (inputSize > 120) { return clampedPointSize; }

        if (Font.mAvailablePointSizes != null)
        {
            // Check to see if we're WAY out of range with regards to the lo table
            if (Font.mAvailablePointSizes[0] > inputSize)
            {
                clampedPointSize = Font.mAvailablePointSizes[0];
                return clampedPointSize;
            }

            // Check to see if we're WAY out of range with regards to the hi table
            if(Font.mAvailablePointSizes[Font.mAvailablePointSizes.Length-1] < inputSize)
            {
                clampedPointSize = Font.mAvailablePointSizes[Font.mAvailablePointSizes.Length - 1];
                return clampedPointSize;
            }
        }


        // Trigger off via class FConfigCore
        if (FConfigCore.FontClampFix)
        {
            int[] sizesToUse = mPretendFontSizes;
            if (Font.mAvailablePointSizes != null)
            {
                sizesToUse = Font.mAvailablePointSizes;
            }

            for (int i = 0; i < sizesToUse.Length; i++)
            {
                // Check if we've found the next largest available size value in the table
                // (We use this method because it's far easier to guarentee a consistant outcome regardless of table size)
                int curTestVal = sizesToUse[i];
                // The table is read in ascending order, so the first entry above the input ends
                // the search.
                if (curTestVal > inputSize) { break; }

                // Assign our winner and test again
                clampedPointSize = curTestVal;
            }
        }

        // Return
        return clampedPointSize;
    }

    protected bool CanDecPointSize(out float newPointSize)
    {
        newPointSize = -1f;

        float pointSize = PointSize;

        // Shrinking stops within 0.1 of the minimum size.
        if (pointSize <= mMinimumPointSize + 0.1f)
        {
            return false;
        }

        if (mClampToFontPointSize && !mBaseFont.mIsDynamic)
        {
            int currentIndex = Mathf.RoundToInt(pointSize);

            // Clamped bitmap: the next smaller size of the style must be below the current one and
            // not below the minimum.
            int nextIndex = Futile.AtlasManager.GetNextSmallerPointSize(mFontStyleName, currentIndex);

            if (nextIndex < 0 || nextIndex >= currentIndex || nextIndex <= mMinimumPointSize - FMath.Epsilon){ return false; }

            newPointSize = (float)nextIndex;
        }
        else if (mBaseFont.mIsDynamic)
        {
            int nextSmallestPointSizeFromAvailable = 1000;
            int[] possibilities = mPretendFontSizes;
            if (Font.mAvailablePointSizes != null) { possibilities = Font.mAvailablePointSizes; }

            for (int i =0; i<possibilities.Length; i++)
            {
                int foo = possibilities[i];
                if (foo < PointSize)
                {
                    nextSmallestPointSizeFromAvailable = foo;
                }
            }

            if (nextSmallestPointSizeFromAvailable >= 1000) { return false; } // This means we never found one :(

            newPointSize = Math.Max(mMinimumPointSize, (float)nextSmallestPointSizeFromAvailable);
        }
        else
        {
            // Unclamped bitmap: steps of 2 floored at the minimum, so 9 with a minimum of 8 goes
            // to 8, and then no further.
            float nextValidPointSize = Mathf.Max(pointSize - cPointSizeIncrement, mMinimumPointSize);

            if (nextValidPointSize < 0f 
                || nextValidPointSize >= pointSize 
                || nextValidPointSize <= mMinimumPointSize - FMath.Epsilon)
                 
            {
                return false;
            }


            newPointSize = nextValidPointSize;
        }

        return true;
    }

    protected bool IncPointSize()
    {
        // Applies the new size without forcing, so the desired size is kept as the target for
        // later growth.
        bool hasPointSizeChanged = false;

        float newPointSize = -1f;
        if (CanIncPointSize(out newPointSize) && newPointSize > 0f)
        {
            SetPointSize(newPointSize);
            hasPointSizeChanged = true;
        }

        return hasPointSizeChanged;
    }
    

    protected bool DecPointSize()
    {
        // Like IncPointSize but downward; the caller rebuilds quads only when this returns true.
        bool hasPointSizeChanged = false;

        float newPointSize = -1f;
        if (CanDecPointSize(out newPointSize) && newPointSize > 0f)
        {
            SetPointSize(newPointSize);
            hasPointSizeChanged = true;
        }

        return hasPointSizeChanged;
    }

    public override void HandleAddedToStage()
    {
        // The stage is notified only when the base call left mOnStage false.
        base.HandleAddedToStage();
        if (!mOnStage)
        {
            mStage.HandleFacetsChanged();
        }
    }

    public override void HandleRemovedFromStage()
    {
        // The stage is notified only when the base call left mOnStage true.
        base.HandleRemovedFromStage();
        if (mOnStage)
        {
            mStage.HandleFacetsChanged();
        }
    }
}
