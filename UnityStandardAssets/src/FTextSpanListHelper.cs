/*
 * Maps a list of text spans onto one flat character index space. The constructor sums the span
 * lengths, SetIndex finds the span and offset for a flat index, and IsWhiteSpace asks that span
 * about that offset. GetWrapString joins each span's wrap string; string spans contribute their
 * text and image spans a single space.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class FTextSpanListHelper
{
    protected List<FTextSpan> mSpans;
    protected int mTotalLength;

    protected int mIndex;
    protected int mIndexWithinSpan;
    protected int mSpanIndex;
    protected FTextSpan mSpan;

    public int TotalLength { get { return mTotalLength; } }

    public FTextSpan Span { get { return mSpan; } }
    public int IndexWithinSpan { get { return mIndexWithinSpan; } }

    public bool IsWhiteSpace { get { return Span == null || Span.IsWhiteSpaceAtIndex(IndexWithinSpan); } }

    public FTextSpanListHelper(List<FTextSpan> spans)
    {
        mSpans = spans;
        for(int i = 0; i < spans.Count; i++)
            mTotalLength += spans[i].Length;
        // An empty list leaves mSpan null, which IsWhiteSpace treats as whitespace.
        if(mTotalLength > 0)
            SetIndex(0);
    }

    /// <summary>
    /// Scans the spans, adding up their lengths, until the index falls inside one; lengths 3 and 4
    /// with index 5 give the second span at offset 2. Zero-length spans are skipped, and an index
    /// at or past the total throws IndexOutOfRangeException.
    /// </summary>
    public void SetIndex(int index)
    {
        var spanStartIndex = 0;
        // This scans the span list from the start on every call, and this method gets called a lot.
        for(int i = 0; i < mSpans.Count; i++)
        {
            var span = mSpans[i];
            var spanLength = span.Length;

            var indexWithinSpan = index - spanStartIndex;
            if(indexWithinSpan < spanLength)
            {
                mIndex = index;
                mSpan = span;
                mIndexWithinSpan = indexWithinSpan;
                return;
            }

            spanStartIndex += spanLength;
        }

        throw new IndexOutOfRangeException();
    }

    public string GetWrapString()
    {
        var sb = new StringBuilder();
        for(int i = 0; i < mSpans.Count; i++)
        {
            var span = mSpans[i];
            sb.Append(span.WrapString);
        }

        return sb.ToString();
    }

}
