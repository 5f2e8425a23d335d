/*
 * Expands special XML markup elements into text spans. The element name is split on dots, and the
 * first word picks a handler. HoverUnit.Health and HoverUnit.VisibleName read from the unit last
 * passed to SetHoverUnit. Glyph.<action> yields an input glyph image or, on the keyboard path, a
 * localized string. Each handler returns null when it cannot produce a span, and so does an
 * unknown first word.
 */
using Rewired;
using System;
using System.Xml;
using UnityEngine;

public static class FTextMarkupContext
{
    /// <summary>
    /// Held weakly, so the hover context does not keep the unit from being garbage collected.
    /// </summary>
    static WeakReference<FUnit> mHoverUnitRef;

    public static FUnit HoverUnit
    {
        get
        {
            FUnit u = null;
            // Returns null if SetHoverUnit has never been called, or once the unit has been
            // collected.
            if (mHoverUnitRef != null)
            {
                mHoverUnitRef.TryGetTarget(out u);
            }
            return u;
        }
    }

    public static void SetHoverUnit(FUnit unit)
    {
        mHoverUnitRef = new WeakReference<FUnit>(unit);
    }

    public static FTextSpan ParseSpecialXMLTag(XmlNode node, int playerContextID)
    {
        if (node == null)
        {
            return null;
        }
        // Example: an element named "HoverUnit.Health" gives ["HoverUnit", "Health"].
        string[] nameAttributeWords = node.Name.Split('.');
        if (nameAttributeWords.Length < 1)
        {
            return null;
        }
        switch (nameAttributeWords[0])
        {
            case "HoverUnit":
                return ParseHoverUnit(nameAttributeWords, node);
            case "Glyph":
                return ParseGlyph(nameAttributeWords, node, playerContextID);
            default:
                return null;
        }
    }

    static FTextSpan ParseHoverUnit(string[] nameAttributeWords, XmlNode node)
    {
        if (nameAttributeWords.Length < 2)
        {
            return null;
        }

        //Returning null indicates failure to parse the tag, returning a string of no length indicates a successful parse
        string text = null;
        FUnit hoverUnit = HoverUnit;
        if (hoverUnit == null)
        {
            return null;
        }
        // Any other second word leaves text null, so the tag counts as unparsed; a null
        // VisibleName has the same result.
        switch (nameAttributeWords[1])
        {
            case "Health":
                // A hover unit is known to be set at this point.
                text = hoverUnit.GetResource("Health").ToString();
                break;
            case "VisibleName":
                text = hoverUnit.VisibleName;
                break;
            default:
                break;
        }

        if (text != null)
        {
            return new FTextSpanString() { Text = text };
        }

        return null;
    }

    static FTextSpan ParseGlyph(string[] nameAttributeWords, XmlNode node, int playerContextID)
    {
        if (nameAttributeWords.Length < 2)
        {
            return null;
        }

        string glyph = null;
        string locKey = null;

        // ID 3 uses the Rewired player for human player B; every other ID, -1 included, uses
        // player A.
        Rewired.Player rwPlayer = playerContextID == 3 ? FInputManager.RewiredPlayerForHumanPlayerB : FInputManager.RewiredPlayerForHumanPlayerA;

        // Keyboard glyphs are used only outside gamepad mode, and only for ID 1 or for ID -1 when
        // not in co-op. Every other case, such as ID 3 on keyboard, asks for a controller glyph
        // from the chosen Rewired player.
        if (!FInputManager.GamepadMode &&
            (playerContextID == 1 || 
                (playerContextID == -1 && !FApp.IsCoOp)))
        {
            glyph = FInputManager.Instance.GetKeyboardGlyph(nameAttributeWords[1]);
            if (String.IsNullOrEmpty(glyph))
            {
                // A localization key is looked up only on the keyboard path and only when no glyph
                // name was found, so the controller path has no text fallback.
                locKey = FInputManager.Instance.GetKeyboardLocString(nameAttributeWords[1]);
            }
        }
        else
        {
            glyph = FInputManager.Instance.GetGlyph(nameAttributeWords[1], rwPlayer);
        }

        if (!String.IsNullOrEmpty(glyph))
        {
            FTextSpanImage image = new FTextSpanImage();
            // The glyph string is used as the image's element name, and the image is drawn in
            // white.
            image.SetElementByName(glyph);
            image.Color = Color.white;
            return image;
        }

        //Fall back to localization if no glyph found
        if (!String.IsNullOrEmpty(locKey))
        {
            string locString = FLoc.GetString(locKey);
            if (!String.IsNullOrEmpty(locString))
            {
                return new FTextSpanString() { Text = locString };
            }
        }

        // Reached when neither a glyph nor a non-empty localized string was found.
        return null;
    }
}
