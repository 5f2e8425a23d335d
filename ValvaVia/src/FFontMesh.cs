/*
 * Renders a text string as world-space mesh geometry under this object's transform, with one child
 * object per text line. Each change to the text, color, style or size rebuilds the single text
 * span and then the child meshes. The whole block is scaled so that one font line height equals
 * TargetHeight and is centered on the transform. The font is looked up lazily from the style and
 * point size. Only UpdateSpans does that lookup, and it runs from the property setters, so
 * UpdateMesh draws nothing until one of them has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FFontMesh : MonoBehaviour
{
    /// <summary>
    /// Serialized but hidden so the properties below stay the only edit path, because they trigger
    /// the rebuild.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected Color mBaseColor = Color.white;
    [SerializeField]
    [HideInInspector]
    protected string mBaseFontStyle = "DefaultStyle";
    [SerializeField]
    [HideInInspector]
    protected int mBasePointSize = 48;

    public float TargetHeight = 1f;

    protected FFont mFont;

    /// <summary>
    /// Child line components created by the last UpdateMesh; they are destroyed and recreated on
    /// every rebuild.
    /// </summary>
    protected List<FFontMeshTextLine> mLines = new List<FFontMeshTextLine>();

    protected string mText = "";

    protected List<FTextSpan> mSpans = new List<FTextSpan>();

    public string Text
    {
        get
        {
            return this.mText;
        }
        set
        {
            if (this.mText == value)
            {
                return;
            }
            this.mText = value;
            this.UpdateSpans();
            this.UpdateMesh();
        }
    }

    public Color BaseColor
    {
        get
        {
            return this.mBaseColor;
        }
        set
        {
            if (this.mBaseColor != value)
            {
                this.mBaseColor = value;
                this.UpdateSpans();
                this.UpdateMesh();
            }
        }
    }

    public string BaseFontStyle
    {
        get
        {
            return this.mBaseFontStyle;
        }
        set
        {
            if (this.mBaseFontStyle != value)
            {
                this.mBaseFontStyle = value;
                // Clearing the font forces UpdateSpans to fetch a font for the new style.
                this.mFont = null;
                this.UpdateSpans();
                this.UpdateMesh();
            }
        }
    }

    public int BasePointSize
    {
        get
        {
            return this.mBasePointSize;
        }
        set
        {
            if (this.mBasePointSize != value)
            {
                this.mBasePointSize = value;
                this.mFont = null;
                this.UpdateSpans();
                this.UpdateMesh();
            }
        }
    }

    public void Awake()
    {
        // mFont is not serialized, so it is still null here unless a setter already ran. This call
        // therefore only clears any tracked line objects.
        this.UpdateMesh();
    }

    public void UpdateMesh()
    {
        // Removes the previous lines first, so a rebuild never stacks new lines on old ones, even
        // when it exits early below.
        foreach (var ffontMeshTextLine in this.mLines)
        {
            UnityEngine.Object.Destroy(ffontMeshTextLine.gameObject);
        }
        this.mLines.Clear();
        if (Futile.Instance == null)
        {
            return;
        }
        if (this.mFont == null)
        {
            return;
        }
        FTextParams textParams = new FTextParams();
        bool flag;
        List<FLetterQuadLine> quadInfoForText = FTextBuilder.GetQuadInfoForText(this.mSpans, textParams, false, 1f, false, this.mFont, out flag, false, this.BasePointSize, FontStyle.Normal, int.MaxValue);
        if (quadInfoForText == null || quadInfoForText.Count <= 0)
        {
            return;
        }
        // Finds the combined bounds of all lines, which are used to center the block.
        int count = quadInfoForText.Count;
        float num = float.MaxValue;
        float num2 = float.MinValue;
        float num3 = float.MaxValue;
        float num4 = float.MinValue;
        for (int i = 0; i < count; i++)
        {
            FLetterQuadLine fletterQuadLine = quadInfoForText[i];
            num = Math.Min(fletterQuadLine.Bounds.yMin, num);
            num2 = Math.Max(fletterQuadLine.Bounds.yMax, num2);
            num3 = Math.Min(fletterQuadLine.Bounds.xMin, num3);
            num4 = Math.Max(fletterQuadLine.Bounds.xMax, num4);
        }
        FMatrix fmatrix = new FMatrix();
        // Scaling so one line height becomes TargetHeight. For example, with TargetHeight 1 and
        // LineHeight 50 the scale is 0.02, and bounds x 0 to 200 and y -40 to 10 give an offset of
        // (-2, 0.3).
        float num5 = this.TargetHeight / this.mFont.LineHeight;
        fmatrix.SetScale(num5, num5);
        fmatrix.Translate(-num5 * 0.5f * (num3 + num4), -num5 * 0.5f * (num + num2));
        for (int j = 0; j < count; j++)
        {
            FLetterQuadLine fletterQuadLine2 = quadInfoForText[j];
            // Shifts each line right by half the spare width so lines are centered relative to
            // each other. For example, a 120-wide line in a 200-wide block moves by 40. A lone
            // line gets no vertical offset.
            fletterQuadLine2.CalculateVectors(Mathf.Round((num4 - num3) * 0.5f - fletterQuadLine2.Bounds.width * 0.5f), (count == 1) ? 0f : (-fletterQuadLine2.Bounds.height / 2f), 1f);
            GameObject gameObject = new GameObject("FFontMeshTextLine_" + j)
            {
                transform = 
                {
                    parent = base.transform
                }
            };
            // Resets the child's local transform and copies the parent's layer so the line renders
            // with the parent.
            Vector3 vector = Vector3.zero;
            gameObject.transform.localPosition = vector;
            gameObject.transform.localRotation = Quaternion.identity;
            gameObject.transform.localScale = Vector3.one;
            gameObject.layer = base.gameObject.layer;
            FFontMeshTextLine ffontMeshTextLine = FUtil.GetOrCreateComponent<FFontMeshTextLine>(gameObject);
            ffontMeshTextLine.UpdateMesh(fletterQuadLine2, fmatrix);
            this.mLines.Add(ffontMeshTextLine);
        }
    }

    /// <summary>
    /// Rebuilds the single span carrying the whole text, font and base color; it keeps the old
    /// spans when no font can be found.
    /// </summary>
    protected void UpdateSpans()
    {
        if (Futile.Instance == null)
        {
            return;
        }
        if (this.mFont == null)
        {
            this.mFont = Futile.AtlasManager.GetFontWithStyleAndSize(this.BaseFontStyle, this.BasePointSize);
        }
        if (this.mFont == null)
        {
            return;
        }
        this.mSpans.Clear();
        FTextSpanString item = new FTextSpanString
        {
            Text = this.mText,
            Font = this.mFont,
            Color = this.BaseColor
        };
        this.mSpans.Add(item);
    }
}
