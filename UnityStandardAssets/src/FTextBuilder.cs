/*
 * Turns marked-up text into laid-out letter quads in two stages. GetSpansFromMarkup wraps the text
 * in a root element and parses it as XML, keeping a cache of up to 500 documents evicted
 * least-recently-used when caching is on. It then walks the nodes into coloured text and image
 * spans, with a colour stack and list and paragraph flags shared between the enter and exit
 * callbacks. GetQuadInfoForText lays those spans out into pooled lines of quads, applying kerning,
 * wrapping, clipping, ellipses and optional spline bending. A null result means the layout could
 * not be made now, either because glyphs are missing from the texture or because fontFailed asks
 * for a fallback font.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public static class FTextBuilder {

    /// <summary>
    /// Maps each wrapped markup string to its parsed entry. It must stay in step with
    /// mMemoizedXMLList: every entry is added to and evicted from both together.
    /// </summary>
    private static Dictionary<string, XMLCacheEntry> mMemoizedXML = new Dictionary<string, XMLCacheEntry>();
    /// <summary>
    /// Holds the same entries ordered by last use, oldest first. The front entry is dropped
    /// whenever the count passes 500.
    /// </summary>
    private static LinkedList<XMLCacheEntry> mMemoizedXMLList = new LinkedList<XMLCacheEntry>();
    /// <summary>
    /// Supplies the text for nickname lookup tags. While no handler is registered, those tags add
    /// no span at all.
    /// </summary>
    private static event Func<string> NicknameEvent = null;
    private static bool LoggedUnavailableCharError = false;

    // registers the provider used for <lookup name="nickname"/> tags (never twice)
    public static void AddNicknameEvent(Func<string> func) {
        // Removing before adding is what keeps a handler to one subscription when this is called
        // repeatedly. Removing a delegate that is not subscribed changes nothing, so the first
        // call simply adds it.
        NicknameEvent -= func;
        NicknameEvent += func;
    }

    public static void RemoveNicknameEvent(Func<string> func) {
        // Unsubscribing a delegate that was never added leaves the event unchanged.
        NicknameEvent -= func;
    }

    // lays out the spans into lines of letter quads; returns null when glyphs are not available yet
    public static List<FLetterQuadLine> GetQuadInfoForText(List<FTextSpan> spans, FTextParams textParams, bool allowShrink, float wrapScale, bool convertToEllipses, FFont baseFont, out bool fontFailed, bool maxFallBackReached, int dynamicFontSize = 24, FontStyle dynamicFontStyle = FontStyle.Normal, int typewriterPos = int.MaxValue) {
        float superSample = Futile.DisplayScale;
        fontFailed = false;
        if (baseFont.mIsDynamic) {
            // Dynamic fonts scale the requested point size by two per-font multipliers. For
            // example, 24 with multipliers 1.25 and 1 gives 30.
            dynamicFontSize = Mathf.RoundToInt(dynamicFontSize * baseFont.mDynamicPointScaleMult * baseFont.mDynamicPointScaleMult2);
        }
        // The supersample factor is twice the display scale, capped at 1, unless the config forces
        // it to 2. For example, a display scale of 0.25 gives 0.5, while a scale of 1 gives 2,
        // capped to 1.
        superSample *= 2f;
        superSample = Mathf.Min(1f, superSample);
        if (FConfigCore.DynamicSuperSample) {
            superSample = 2f;
        }
        // This is the pixel size glyphs are rasterized at, truncated to an int. For example, a
        // supersample of 2 at size 30 requests 60.
        int requestSize = (int)(superSample * dynamicFontSize);
        // Pair kerning values are taken relative to a 48-point size, so size 24 halves them.
        float kerningScale = dynamicFontSize / 48f;
        // Kept at 1; it multiplies every pen advance below.
        float spacingScale = 1f;

        List<FLetterQuadLine> lines = new List<FLetterQuadLine>();
        // Empty input yields an empty list rather than null, because null is reserved for layouts
        // that cannot be completed now.
        if (spans == null || spans.Count <= 0) {
            return lines;
        }
        FTextSpanListHelper spanHelper = new FTextSpanListHelper(spans);
        int totalLength = spanHelper.TotalLength;
        if (totalLength <= 0) {
            return lines;
        }
        // The break statuses come from the wrap string for the current UI language and are indexed
        // by the same character position as the main loop.
        FLineBreakStatus[] breaks = FLineBreak.GetBreaks(spanHelper.GetWrapString(), FLoc.UILanguageShort);

        float penX = 0f;
        float penY = 0f;
        FCharInfo charInfo = null;
        char previousChar = '\0';
        float lineHeight;

        if (baseFont.mIsDynamic) {
            // The font's line height is scaled from its base size to the requested size, with the
            // params offset added twice. For example, size 30, base size 60 and line height 80
            // give 40 plus twice the offset, then rounded.
            lineHeight = Mathf.Round(dynamicFontSize / (float)baseFont.UnityFontBaseSize * baseFont.LineHeight + textParams.scaledLineHeightOffset + textParams.scaledLineHeightOffset);
            float manualLineHeight;
            // A manual line height defined for this size replaces the scaled one.
            if (baseFont.TryGetManualLineHeight(dynamicFontSize, out manualLineHeight)) {
                lineHeight = manualLineHeight + textParams.scaledLineHeightOffset + textParams.scaledLineHeightOffset;
            }
            // make sure every glyph is in the font texture before laying out
            for (int spanIndex = 0; spanIndex < spans.Count; spanIndex++) {
                FTextSpanString requestSpan = spans[spanIndex] as FTextSpanString;
                // Every string span's characters must be in the texture before any lookups. Null
                // tells the caller that nothing can be laid out yet, whereas an empty list would
                // mean there is nothing to draw.
                if (requestSpan != null && !baseFont.WrappedRequestCharactersInTexture(requestSpan.Text, requestSize, dynamicFontStyle)) {
                    return null;
                }
            }
        } else {
            // Bitmap fonts add their own scaled offset instead of doubling the params offset.
            lineHeight = baseFont.LineHeight + textParams.scaledLineHeightOffset + baseFont.ScaledLineHeightOffset;
        }

        // Sentinel extents, so the first letter placed on a line sets the real bounds.
        float minX = 100000f;
        float maxX = -100000f;
        // The line's vertical bounds start one line height below the pen, since y decreases
        // downward.
        float minY = penY - lineHeight;
        float maxY = penY;
        FLetterQuadLine line = FTextBuilderPools.FLetterQuadLinePool.Get();
        int lastBreakIndex = -1;
        // A clip size of zero or less turns clipping off on that axis.
        bool clipWidth = textParams.ClipWidth > 0f;
        bool clipHeight = textParams.ClipHeight > 0f;
        bool reachedBottom = false;
        // The clip bottom is negative because lines are laid out downward from y = 0.
        float clipBottom = -textParams.ClipHeight - baseFont.VerticalCenteringOffset;

        for (int index = 0; index < totalLength; index++) {
            spanHelper.SetIndex(index);
            FTextSpan span = spanHelper.Span;
            Color32 color = span.Color;
            // Characters at or past the typewriter position are still laid out, only in a clear
            // colour, so the layout does not move as the text is revealed.
            if (typewriterPos != int.MaxValue && index >= typewriterPos) {
                color = FTextSpan.Clear;
            }

            char letter = '\uFFFF';
            FFont font = baseFont;
            // An exact type check, so subclasses of FTextSpanString are not treated as text here.
            if (span.GetType() == typeof(FTextSpanString)) {
                FTextSpanString stringSpan = (FTextSpanString)span;
                letter = stringSpan.Text[spanHelper.IndexWithinSpan];
                font = stringSpan.Font;
            }

            Vector3 offsets = Vector3.zero;
            float baselineOffset = 0f;
            Vector3 typesettingOffsets;
            // The per-size typesetting table supplies an x offset applied at each line start and a
            // y value used as the baseline offset.
            if (baseFont.mIsDynamic && baseFont.TryGetTypesettingOffsetsBySize(dynamicFontSize, out typesettingOffsets)) {
                offsets.x = typesettingOffsets.x;
                baselineOffset = typesettingOffsets.y;
            }
            if (index == 0 && font.mIsDynamic) {
                penX += offsets.x;
                penY += offsets.y;
            }

            FLineBreakStatus breakStatus = breaks[index];
            // A must-break on the final character is not treated as a break. It falls through and
            // is laid out like any other character, so a trailing newline adds no empty line.
            if (breakStatus == FLineBreakStatus.MustBreak && index != totalLength - 1) {
                // hard line break
                line.Bounds.Set(minX, minY, maxX - minX, maxY - minY);
                penX = 0f;
                if (font.mIsDynamic) {
                    penX += offsets.x;
                }
                penY -= lineHeight;
                minX = 100000f;
                maxX = -100000f;
                minY = penY - lineHeight;
                maxY = penY;
                lines.Add(line);
                // Once a letter has reached the clip bottom, no further lines are started.
                if (reachedBottom) {
                    line = null;
                    break;
                }
                line = FTextBuilderPools.FLetterQuadLinePool.Get();
                // The new line has no break opportunity yet, so a wrap before one occurs moves
                // only the overflowing letter.
                lastBreakIndex = -1;
            } else {
                FLetterQuad quad = FTextBuilderPools.FLetterQuadPool.Get();
                charInfo = null;

                if (span.GetType() == typeof(FTextSpanString)) {
                    // The won sign is looked up as the fullwidth won sign.
                    if (letter == '\u20A9') {
                        letter = '\uFFE6';
                    }
                    if (baseFont.mIsDynamic) {
                        CharacterInfo unityCharInfo;
                        bool found = baseFont.WrappedGetCharacterInfo(letter, out unityCharInfo, requestSize, dynamicFontStyle);
                        // If the glyph is missing and the base font lacks the character,
                        // fontFailed is set and null is returned so the caller can try another
                        // font. Once maxFallBackReached is true, this path is skipped.
                        if (!found && !maxFallBackReached && ShouldFontFallback(letter, baseFont)) {
                            fontFailed = true;
                            return null;
                        }
                        if (!found) {
                            // The font reports the character, but it is not rasterized yet, so the
                            // layout is abandoned with null.
                            if (baseFont.HasCharacter(letter)) {
                                return null;
                            }
                            // A missing whitespace glyph is skipped without advancing the pen.
                            // Because continue bypasses the update at the loop end, previousChar
                            // also stays unchanged.
                            if (char.IsWhiteSpace(letter)) {
                                continue;
                            }
                            // Any other missing glyph is drawn as '?'.
                            baseFont.WrappedGetCharacterInfo('?', out unityCharInfo, requestSize, dynamicFontStyle);
                        }
                        charInfo = baseFont.GetCharInfo(unityCharInfo, dynamicFontSize, requestSize);
                    } else {
                        // Bitmap lookups use the span's font, while the fallback check below tests
                        // the base font.
                        charInfo = FDictionaryExtensions.Get<char, FCharInfo>((IDictionary<char, FCharInfo>)font.CharInfosByID, letter, null);
                        if (charInfo == null) {
                            if (char.IsWhiteSpace(letter)) {
                                continue;
                            }
                            if (ShouldFontFallback(letter, baseFont) && !maxFallBackReached) {
                                fontFailed = true;
                                return null;
                            }
                            // '?' is the substitute glyph; if it is missing too, the letter is
                            // dropped.
                            charInfo = FDictionaryExtensions.Get<char, FCharInfo>((IDictionary<char, FCharInfo>)font.CharInfosByID, '?', null);
                            if (charInfo == null) {
                                continue;
                            }
                        }
                    }
                    quad.uvTopLeft = charInfo.uvTopLeft;
                    quad.uvTopRight = charInfo.uvTopRight;
                    quad.uvBottomRight = charInfo.uvBottomRight;
                    quad.uvBottomLeft = charInfo.uvBottomLeft;
                    quad.shader = font.FontShader;

                    float kerning;
                    if (baseFont.mIsDynamic) {
                        float pairKerning = 0f;
                        if (baseFont.mDyanimcKerningPairs != null) {
                            // The pair key packs the previous character into the high 16 bits and
                            // the current one into the low bits. For example, 'A' then 'V' gives
                            // 0x00410056, and at the start of a line the key is just the letter.
                            int pairKey = previousChar << 16 | letter;
                            int pairValue = baseFont.mDyanimcKerningPairs.GetPair(pairKey);
                            // On spline text, the pair "ad" is forced to -35 and any pair starting
                            // with 'r' to 30.
                            if (textParams.Spline != null) {
                                if (previousChar == 'a' && letter == 'd') {
                                    pairValue = -35;
                                }
                                if (previousChar == 'r') {
                                    pairValue = 30;
                                }
                            }
                            // The stored pair value is converted to pixels and then scaled. For
                            // example, -20 at size 24 gives -20 × 0.046875 × 0.5 ≈ -0.47.
                            pairKerning = pairValue * 0.046875004f;
                            pairKerning *= kerningScale;
                        }
                        kerning = pairKerning + textParams.scaledKerningOffset + textParams.scaledKerningOffset;
                    } else {
                        int pairKey = previousChar << 16 | letter;
                        float pairKerning = 0f;
                        if (font.KerningInfos != null) {
                            font.KerningInfos.TryGetValue(pairKey, out pairKerning);
                        }
                        // Bitmap kerning comes from the font's table; a missing pair leaves 0.
                        kerning = pairKerning + textParams.scaledKerningOffset + font.ScaledKerningOffset;
                    }
                    penX += kerning;
                } else if (span.GetType() == typeof(FTextSpanImage)) {
                    FAtlasElement element = ((FTextSpanImage)span).AtlasElement;
                    quad.uvTopLeft = element.uvTopLeft;
                    quad.uvTopRight = element.uvTopRight;
                    quad.uvBottomRight = element.uvBottomRight;
                    quad.uvBottomLeft = element.uvBottomLeft;
                    quad.shader = FShader.Normal;
                    quad.IsImage = true;
                    quad.trimLeftNormalized = element.mTrimLeftNormalized;
                    quad.trimBottomNormalized = element.mTrimBottomNormalized;
                    quad.trimWidthNormalized = element.mTrimWidthNormalized;
                    quad.trimHeightNormalized = element.mTrimHeightNormalized;
                    // images are sized to the line height, keeping their aspect ratio
                    charInfo = new FCharInfo();
                    charInfo.charID = '\uFFFF';
                    // For example, a line height of 40 and a 64×32 source give a 40-high, 80-wide
                    // image. The advance equals the width, so the next letter follows directly
                    // after it.
                    charInfo.height = font.mIsDynamic ? font.LineHeight * dynamicFontSize / font.mUnityFont.fontSize : font.LineHeight;
                    charInfo.width = charInfo.height * element.SourceSize.x / element.SourceSize.y;
                    charInfo.xadvance = charInfo.width;
                }

                quad.charInfo = charInfo;
                // The rect's top sits offsetY below the pen and its bottom one glyph height lower,
                // shifted by the baseline offset.
                Rect letterRect = new Rect(penX + charInfo.offsetX, penY + -charInfo.offsetY + -charInfo.height + baselineOffset, charInfo.width, charInfo.height);

                // Vertical clipping applies only when the caller does not allow shrinking.
                if (clipHeight && !allowShrink) {
                    // A letter entirely below the clip area gets no quad, but it marks the bottom
                    // as reached, so the next line break ends the layout.
                    if (letterRect.yMax < clipBottom) {
                        reachedBottom = true;
                        continue;
                    }
                    if (letterRect.yMin < clipBottom) {
                        // cut the letter at the bottom of the clip area
                        float cutRatio = (clipBottom - letterRect.yMin) / (letterRect.yMax - letterRect.yMin);
                        letterRect.yMin = clipBottom;
                        minY = clipBottom;
                        quad.uvBottomLeft += cutRatio * (charInfo.uvTopLeft - charInfo.uvBottomLeft);
                        quad.uvBottomRight += cutRatio * (charInfo.uvTopRight - charInfo.uvBottomRight);
                        reachedBottom = true;
                    }
                }

                if (clipWidth) {
                    // Without wrapping, the first letter that starts beyond the clip width ends
                    // the layout; the current line is still added by the final block.
                    if (!textParams.Wrap && letterRect.xMin > textParams.ClipWidth) {
                        break;
                    }
                    // Overflow triggers at 95% of the clip width, measured on the right edge
                    // scaled by wrapScale. For example, a clip width of 200 gives a limit of 190,
                    // so a letter ending at 192 overflows.
                    if (letterRect.xMax * wrapScale > textParams.ClipWidth * 0.95f) {
                        // Wrapping needs at least one character on the line; a lone overflowing
                        // letter instead falls through to the ellipsis or cut below.
                        if (textParams.Wrap && line.HasAnyCharacters) {
                            // wrap: move everything after the last break opportunity to a new line
                            int stepBack = 1;
                            if (lastBreakIndex >= 0) {
                                int removeCount = index - lastBreakIndex - 1;
                                if (removeCount > 0) {
                                    // maxX takes the value RemoveLast returns after removing those
                                    // quads.
                                    maxX = line.RemoveLast(removeCount);
                                    stepBack += removeCount;
                                }
                            }
                            line.Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
                            penX = 0f;
                            if (font.mIsDynamic) {
                                penX += offsets.x;
                            }
                            penY -= lineHeight;
                            minX = 100000f;
                            maxX = -100000f;
                            minY = penY - lineHeight;
                            maxY = penY;
                            lines.Add(line);
                            if (reachedBottom) {
                                line = null;
                                break;
                            }
                            line = FTextBuilderPools.FLetterQuadLinePool.Get();
                            lastBreakIndex = -1;

                            index -= stepBack;
                            // The span and colour are reloaded for the rewound index because the
                            // optional indent spaces below use them.
                            spanHelper.SetIndex(index);
                            span = spanHelper.Span;
                            color = span.Color;
                            if (typewriterPos != int.MaxValue && index >= typewriterPos) {
                                color = FTextSpan.Clear;
                            }

                            // WrapAddSpaces indents continuation lines with one space quad
                            // stretched by that count. For example, 2 doubles the quad's width and
                            // moves the pen two space advances.
                            if (textParams.WrapAddSpaces > 0) {
                                charInfo = FDictionaryExtensions.Get<char, FCharInfo>((IDictionary<char, FCharInfo>)font.CharInfosByID, ' ', null);
                                FLetterQuad spaceQuad = FTextBuilderPools.FLetterQuadPool.Get();
                                spaceQuad.charInfo = charInfo;
                                spaceQuad.uvTopLeft = charInfo.uvTopLeft;
                                spaceQuad.uvTopRight = charInfo.uvTopRight;
                                spaceQuad.uvBottomRight = charInfo.uvBottomRight;
                                spaceQuad.uvBottomLeft = charInfo.uvBottomLeft;
                                spaceQuad.shader = font.FontShader;
                                spaceQuad.rect = new Rect(penX + charInfo.offsetX, penY - charInfo.offsetY - charInfo.height, charInfo.width * textParams.WrapAddSpaces, charInfo.height);
                                line.AddLetterQuad(span.Atlas, color, spaceQuad.shader, spaceQuad);
                                minX = Math.Min(minX, spaceQuad.rect.xMin);
                                maxX = Math.Max(maxX, spaceQuad.rect.xMax);
                                penX += charInfo.xadvance * font.mDynamicSpacingMult * spacingScale * textParams.WrapAddSpaces;
                            }
                            // previousChar is cleared so the first letter on the new line is not
                            // kerned against the old line. The continue skips the update at the
                            // loop end.
                            previousChar = '\0';
                            continue;
                        }

                        // This path is reached when wrapping is off or the line is still empty.
                        if (convertToEllipses) {
                            char dot = '.';
                            if (baseFont.mIsDynamic) {
                                // The dot is requested into the texture first; if it is still
                                // unavailable, the layout returns null.
                                baseFont.WrappedRequestCharactersInTexture(".", requestSize, dynamicFontStyle);
                                CharacterInfo dotInfo;
                                if (!baseFont.WrappedGetCharacterInfo(dot, out dotInfo, requestSize, dynamicFontStyle)) {
                                    return null;
                                }
                                charInfo = baseFont.GetCharInfo(dotInfo, dynamicFontSize, requestSize);
                            } else {
                                charInfo = FDictionaryExtensions.Get<char, FCharInfo>((IDictionary<char, FCharInfo>)font.CharInfosByID, dot, null);
                                if (charInfo == null) {
                                    charInfo = FDictionaryExtensions.Get<char, FCharInfo>((IDictionary<char, FCharInfo>)font.CharInfosByID, '?', null);
                                }
                            }
                            float dotAdvance = charInfo.xadvance * font.mDynamicSpacingMult * spacingScale;
                            // Trimming only happens once more than five characters have been
                            // processed.
                            if (index > 4) {
                                // drop letters from the end until three dots fit
                                float ellipsisWidth = dotAdvance * 3f;
                                int removeCount = 0;
                                if (line.LetterQuadGroups != null) {
                                    bool fits = false;
                                    // The loop walks quads backward, setting the pen to each
                                    // quad's right edge until three dots fit. For example, with a
                                    // clip width of 100 and a dot advance of 5, edges of 95, 88
                                    // and 83 remove 2 quads and leave the pen at 83.
                                    for (int groupIndex = line.LetterQuadGroups.Count - 1; groupIndex > -1 && !fits; groupIndex--) {
                                        FLetterQuadGroup group = line.LetterQuadGroups[groupIndex];
                                        for (int quadIndex = group.Quads.Count - 1; quadIndex > 0; quadIndex--) {
                                            penX = group.Quads[quadIndex].rect.xMax;
                                            if (penX + ellipsisWidth <= textParams.ClipWidth) {
                                                fits = true;
                                                break;
                                            }
                                            removeCount++;
                                        }
                                    }
                                }
                                if (removeCount > 0) {
                                    line.RemoveLast(removeCount);
                                }
                            }
                            if (charInfo == null) {
                                break;
                            }
                            // The dots are placed from the trimmed pen position. The break leaves
                            // the line non-null, so the final block adds it to the result.
                            for (int dotIndex = 0; dotIndex < 3; dotIndex++) {
                                FLetterQuad dotQuad = FTextBuilderPools.FLetterQuadPool.Get();
                                dotQuad.charInfo = charInfo;
                                dotQuad.uvTopLeft = charInfo.uvTopLeft;
                                dotQuad.uvTopRight = charInfo.uvTopRight;
                                dotQuad.uvBottomRight = charInfo.uvBottomRight;
                                dotQuad.uvBottomLeft = charInfo.uvBottomLeft;
                                dotQuad.shader = font.FontShader;
                                dotQuad.rect = new Rect(penX + charInfo.offsetX, penY - charInfo.offsetY - charInfo.height, charInfo.width, charInfo.height);
                                line.AddLetterQuad(span.Atlas, color, dotQuad.shader, dotQuad);
                                minX = Math.Min(minX, dotQuad.rect.xMin);
                                maxX = Math.Max(maxX, dotQuad.rect.xMax);
                                penX += dotAdvance;
                            }
                            break;
                        }

                        // cut the letter at the right edge of the clip area
                        float keepRatio = (textParams.ClipWidth - letterRect.xMin) / (letterRect.xMax - letterRect.xMin);
                        letterRect.xMax = textParams.ClipWidth;
                        quad.uvTopRight = charInfo.uvTopLeft + keepRatio * (charInfo.uvTopRight - charInfo.uvTopLeft);
                        quad.uvBottomRight = charInfo.uvBottomLeft + keepRatio * (charInfo.uvBottomRight - charInfo.uvBottomLeft);
                        quad.rect = letterRect;
                        line.AddLetterQuad(span.Atlas, color, quad.shader, quad);
                        // The line is added and then set to null here, so the final block does not
                        // add it a second time.
                        line.Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
                        lines.Add(line);
                        line = null;
                        break;
                    }
                }

                // Only characters that received a quad are recorded as wrap points.
                if (breakStatus == FLineBreakStatus.AllowBreak) {
                    lastBreakIndex = index;
                }
                // A zero-width glyph, such as a space, takes its advance as its width so the
                // bounds cover it.
                if (letterRect.width == 0f) {
                    letterRect.width = charInfo.xadvance;
                }
                quad.rect = letterRect;
                line.AddLetterQuad(span.Atlas, color, quad.shader, quad);
                minX = Math.Min(minX, letterRect.xMin);
                maxX = Math.Max(maxX, letterRect.xMax);
                penX += charInfo.xadvance * font.mDynamicSpacingMult * spacingScale;
                // maxX includes the pen position, so the trailing advance counts toward the line
                // width.
                maxX = Math.Max(maxX, penX);
            }
            // previousChar is updated here for the next letter's kerning; none of the continue
            // paths reach this line.
            previousChar = letter;
        }

        // The last line is kept only if it holds characters, so an empty trailing line is dropped.
        if (line != null && line.HasAnyCharacters) {
            line.Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
            lines.Add(line);
        }

        if (baseFont.mIsDynamic) {
            for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++) {
                line = lines[lineIndex];
                float boundsWidth = line.Bounds.width;
                float boundsHeight = line.Bounds.height;
                Vector3 sizeOffsets;
                // For dynamic fonts, each line's bounds are widened by the size table's z value.
                if (baseFont.TryGetTypesettingOffsetsBySize(dynamicFontSize, out sizeOffsets)) {
                    boundsWidth += sizeOffsets.z;
                }
                line.Bounds = new Rect(line.Bounds.x, line.Bounds.y, boundsWidth, boundsHeight);
            }
        }

        // bend the letters along the spline
        if (textParams.Spline != null) {
            // The text is fitted to the horizontal span between the spline's first and last keys.
            float splineWidth = textParams.Spline.GetLastKey().x - textParams.Spline.GetFirstKey().x;
            for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++) {
                line = lines[lineIndex];
                minX = line.Bounds.xMin;
                maxX = line.Bounds.xMax;
                minX = -0.5f * (splineWidth - (maxX - minX));
                for (int groupIndex = 0; groupIndex < line.LetterQuadGroups.Count; groupIndex++) {
                    FLetterQuadGroup group = line.LetterQuadGroups[groupIndex];
                    for (int quadIndex = 0; quadIndex < group.Quads.Count; quadIndex++) {
                        FLetterQuad letterQuad = group.Quads[quadIndex];
                        if (letterQuad != null) {
                            float position = (letterQuad.rect.center.x - minX) / splineWidth;
                            Vector2 point = textParams.Spline.Evaluate(position);
                            // Each quad is raised by the curve's y at its centre and rotated to
                            // the tangent angle in radians.
                            letterQuad.rect.y += point.y;
                            Vector2 tangent = textParams.Spline.EvaluateTangent(position);
                            letterQuad.rotation = Mathf.Atan2(tangent.y, tangent.x);
                        }
                    }
                }
            }
        }
        return lines;
    }

    /// <summary>
    /// Fallback is requested only when the config enables it and the base font lacks the character.
    /// </summary>
    private static bool ShouldFontFallback(char letter, FFont baseFont) {
        if (!FConfigCore.DynamicFontsFallback) {
            return false;
        }
        if (!baseFont.HasCharacter(letter)) {
            return true;
        }
        return false;
    }

    // parses the markup (cached when enabled) and returns the resulting spans
    public static List<FTextSpan> GetSpansFromMarkup(string markedUpText, FFont defaultFont, Color defaultColor, int playerContextID, out XmlDocument doc) {
        // The root element lets plain text sit at the top level and keeps whitespace. The wrapped
        // string is also the cache key.
        string markup = "<markup xml:space='preserve'>" + markedUpText + "</markup>";
        doc = null;
        XMLCacheEntry cacheEntry = null;
        // The markup is parsed when caching is off or the cache misses; on a hit, doc stays null
        // here.
        if (!FConfigCore.CacheXMLMarkup || !mMemoizedXML.TryGetValue(markup, out cacheEntry)) {
            doc = new XmlDocument();
            // With a null resolver, no external resources referenced by the markup are fetched.
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            try {
                doc.LoadXml(markup);
            } catch (Exception) {
                List<FTextSpan> errorSpans = new List<FTextSpan>();
                FTextSpanString errorSpan = new FTextSpanString();
                errorSpan.Text = "PARSE_ERROR: " + markedUpText;
                errorSpan.Color = (Color32)defaultColor;
                errorSpan.Font = defaultFont;
                errorSpans.Add(errorSpan);
                return errorSpans;
            }
            if (FConfigCore.CacheXMLMarkup) {
                cacheEntry = new XMLCacheEntry(markup, doc);
                mMemoizedXML[markup] = cacheEntry;
                mMemoizedXMLList.AddLast(cacheEntry);
                // Adding the 501st entry evicts the oldest from both the list and the dictionary.
                if (mMemoizedXMLList.Count > 500) {
                    XMLCacheEntry oldest = mMemoizedXMLList.First.Value;
                    mMemoizedXMLList.RemoveFirst();
                    mMemoizedXML.Remove(oldest.TextKey);
                }
            }
        }
        // On a cache hit, the entry moves to the end of the list to mark it as most recently used.
        if (FConfigCore.CacheXMLMarkup && doc == null && cacheEntry != null) {
            doc = cacheEntry.XmlDoc;
            mMemoizedXMLList.Remove(cacheEntry);
            mMemoizedXMLList.AddLast(cacheEntry);
        }
        return GetSpansFromMarkup(doc, defaultFont, defaultColor, playerContextID);
    }

    /// <summary>
    /// The enter callback adds spans and pushes state. The exit callback undoes that state for each
    /// element, popping colours and resetting flags, and adds trailing newlines.
    /// </summary>
    public static List<FTextSpan> GetSpansFromMarkup(XmlDocument doc, FFont defaultFont, Color defaultColor, int playerContextID) {
        List<FTextSpan> spans = new List<FTextSpan>();
        // A null document or a missing root yields an empty list.
        if (doc == null || doc.DocumentElement == null) {
            return spans;
        }
        // The default colour stays at the bottom of the stack. A <color> element with neither hex
        // nor name pushes the current colour again, so its closing tag pops only that copy.
        Stack<Color> colorStack = new Stack<Color>();
        colorStack.Push(defaultColor);
        int orderedListCount = 1;
        bool orderedList = false;
        bool isHTML = false;
        bool inParagraph = false;
        bool isList = false;

        FXmlElementExtensions.DoDepthFirst(doc.DocumentElement, new Action<XmlNode>((XmlNode child) => {
            if (child.NodeType == XmlNodeType.Text) {
                FTextSpanString textSpan = new FTextSpanString();
                string text = child.Value;
                // Inside a paragraph, newlines in text become spaces, so only the paragraph's end
                // produces line breaks.
                if (inParagraph) {
                    text = text.Replace('\n', ' ');
                }
                textSpan.Text = text;
                textSpan.Font = defaultFont;
                textSpan.Color = (Color32)colorStack.Peek();
                spans.Add(textSpan);
                return;
            }
            if (child.NodeType == XmlNodeType.SignificantWhitespace) {
                FTextSpanString whitespaceSpan = new FTextSpanString();
                // Inside html, newlines are stripped from whitespace-only nodes.
                if (isHTML) {
                    whitespaceSpan.Text = child.Value.Replace("\n", "");
                } else {
                    whitespaceSpan.Text = child.Value;
                }
                whitespaceSpan.Color = (Color32)colorStack.Peek();
                whitespaceSpan.Font = defaultFont;
                spans.Add(whitespaceSpan);
                return;
            }
            if (child.NodeType != XmlNodeType.Element) {
                return;
            }

            XmlElement element = (XmlElement)child;
            string tagName = element.Name;
            if (tagName == "color") {
                string colorValue = FXmlElementExtensions.GetAttrib(element, "hex");
                // When both attributes are present, hex takes precedence over name.
                if (colorValue != null) {
                    colorStack.Push(FUtil.ColorFromHex(colorValue));
                    return;
                }
                colorValue = FXmlElementExtensions.GetAttrib(element, "name");
                if (colorValue != null) {
                    colorStack.Push(FColorNames.Get(colorValue));
                } else {
                    colorStack.Push(colorStack.Peek());
                }
            } else if (tagName == "image") {
                string imageName = FXmlElementExtensions.GetAttrib(element, "name");
                if (imageName != null) {
                    FTextSpanImage imageSpan = new FTextSpanImage();
                    // Image spans take no colour from the stack.
                    imageSpan.SetElementByName(imageName);
                    spans.Add(imageSpan);
                }
            } else if (tagName == "lookup") {
                string lookupName = FXmlElementExtensions.GetAttrib(element, "name");
                // Only the name "nickname" is handled, and only while a provider is registered. An
                // empty result falls back to the localized default player name.
                if (!string.IsNullOrEmpty(lookupName) && lookupName == "nickname" && NicknameEvent != null) {
                    string nickname = FCoreUtil.UnEscapeXML(NicknameEvent.Invoke());
                    if (string.IsNullOrEmpty(nickname)) {
                        nickname = FLoc.GetString("PlayerName.Default", false);
                    }
                    FTextSpanString nicknameSpan = new FTextSpanString();
                    nicknameSpan.Text = nickname;
                    nicknameSpan.Color = (Color32)colorStack.Peek();
                    nicknameSpan.Font = defaultFont;
                    spans.Add(nicknameSpan);
                }
            } else if (tagName == "html") {
                isHTML = true;
            } else if (tagName == "ul" || tagName == "ol") {
                isList = true;
                orderedListCount = 1;
                orderedList = tagName == "ol";
            } else if (tagName == "li") {
                // An item outside a list gets no bullet, though its end still adds a newline.
                if (isList) {
                    FTextSpanString bulletSpan = new FTextSpanString();
                    if (orderedList) {
                        // For example, the third item of an ordered list gets "   3. ".
                        bulletSpan.Text = string.Format("   {0}. ", orderedListCount);
                        orderedListCount++;
                    } else {
                        bulletSpan.Text = "   - ";
                    }
                    bulletSpan.Color = (Color32)colorStack.Peek();
                    bulletSpan.Font = defaultFont;
                    spans.Add(bulletSpan);
                }
            } else if (tagName == "p") {
                inParagraph = true;
            } else if (tagName == "br") {
                FTextSpanString breakSpan = new FTextSpanString();
                breakSpan.Text = "\n";
                breakSpan.Color = (Color32)colorStack.Peek();
                breakSpan.Font = defaultFont;
                spans.Add(breakSpan);
            } else {
                // Any other tag is handed to the localization parser. A span it returns takes the
                // current colour, and string spans also get the default font.
                FTextSpan specialSpan = FLoc.ParseSpecialTag(element, playerContextID);
                if (specialSpan != null) {
                    specialSpan.Color = (Color32)colorStack.Peek();
                    FTextSpanString specialStringSpan = specialSpan as FTextSpanString;
                    if (specialStringSpan != null) {
                        specialStringSpan.Font = defaultFont;
                    }
                    spans.Add(specialSpan);
                }
            }
        }), new Action<XmlNode>((XmlNode child) => {
            if (child.NodeType != XmlNodeType.Element) {
                return;
            }
            if (child.Name == "color") {
                colorStack.Pop();
                return;
            }
            if (child.Name == "html") {
                isHTML = false;
                return;
            }
            if (child.Name == "ol" || child.Name == "ul") {
                // Closing a list clears the list flag and ends the list with a newline.
                isList = false;
                FTextSpanString listEndSpan = new FTextSpanString();
                listEndSpan.Text = "\n";
                listEndSpan.Color = (Color32)colorStack.Peek();
                listEndSpan.Font = defaultFont;
                spans.Add(listEndSpan);
                return;
            }
            if (child.Name == "li") {
                FTextSpanString itemEndSpan = new FTextSpanString();
                itemEndSpan.Text = "\n";
                itemEndSpan.Color = (Color32)colorStack.Peek();
                itemEndSpan.Font = defaultFont;
                spans.Add(itemEndSpan);
                return;
            }
            if (child.Name == "p") {
                inParagraph = false;
                FTextSpanString paragraphEndSpan = new FTextSpanString();
                // A paragraph ends with two newlines, leaving a blank line after it.
                paragraphEndSpan.Text = "\n\n";
                paragraphEndSpan.Color = (Color32)colorStack.Peek();
                paragraphEndSpan.Font = defaultFont;
                spans.Add(paragraphEndSpan);
            }
        }));
        return spans;
    }

    /// <summary>
    /// The entry keeps its key so that evicting it from the list can also remove it from the
    /// dictionary.
    /// </summary>
    private class XMLCacheEntry {
        public string TextKey;
        public XmlDocument XmlDoc;

        public XMLCacheEntry(string textKey, XmlDocument xmlDoc) {
            TextKey = textKey;
            XmlDoc = xmlDoc;
        }
    }
}
