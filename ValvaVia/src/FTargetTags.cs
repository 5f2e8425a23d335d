/*
 * Keeps an ordered list of FTargetTag values plus a cursor into it. ParseTags builds the list from
 * a dot-separated string in which certain keywords decide the kind of the word after them. Callers
 * then walk the list with Peek, PeekType and Take, and rewind it with ResetCurrentTagIndex. The
 * cursor is copied and serialized along with the tags, so a copy or a loaded object resumes where
 * the original stood. CountUnitsMatching rewinds the cursor before handing this object to each
 * unit's IsTags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FTargetTags : ISaveRef, IBinReadWrite
{
    public enum KeyWords
    {
        None,

        Source,
        Target,
        Targets,
        Units,
        Unit,
        Player,
        Players,

        Random,
        All,

        Damaged,
        Stunned,
        Rooted,
        Poisoned,
        Armored,

        Radius,
        Cone,
        Rect,
        Width,
        Length,

        Alliance,
        Alive,
        AliveOrDying,
        Selectable,
        NamedUnit,
        UnitAI,
        PlayerInteractable,
        MobInteractable,

        Zone,
        HasConversation,
        SoloUnit,
        CoopUnit,

        PoweredOn,
        PoweredOff,
        Open,
        Closed,
        On,
        Off,
        Pressed,
        Released,

        HasHint,

        Broken,
        Unbroken,

        ItemReqIncomplete,
        ItemReqPassed
    }

    /// <summary>
    /// Index of the tag that Take returns next; Take moves it from 0 up to Count, after which
    /// HasNextTag is false.
    /// </summary>
    protected int mCurrTagIndex = 0;
    protected List<FTargetTag> mTags = new List<FTargetTag>();

    public FTargetTags() { }

    public FTargetTags(string stringTag)
    {
         // The whole string becomes one String tag without being parsed, dots and a leading '!'
         // included.
         ManualAddTag(FTargetTag.TagTypes.String, stringTag, false);
    }


    public int Index { get { return mCurrTagIndex; } set { mCurrTagIndex = value; } }

    public void Clear()
    {
        mTags.Clear();
        // The cursor is reset so it does not point past the now empty list.
        mCurrTagIndex = 0;
    }

    public int Count { get { return mTags.Count; } }

    public void ManualAddKeywordTag(KeyWords keyword, bool inverse = false)
    {
        ManualAddTag(FTargetTag.TagTypes.KeyWord, keyword, inverse);
    }

    public void ManualAddTag(FTargetTag.TagTypes type, object value, bool inverse = false)
    {
        var newTag = new FTargetTag(type, value, inverse);

        mTags.Add(newTag);
    }

    public bool ParseTags(string tags)
    {
        if (string.IsNullOrEmpty(tags))
        {
            return true;
        }
        // Empty pieces are dropped, so "Units..Alive" gives two words.
        string[] words = tags.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
        // Kind expected for the next word. It starts as KeyWord and changes only after a word
        // parses as that expected kind. Example: in "Units.Radius.5.!Alive", Radius switches the
        // expectation to Float, so "5" becomes Float 5; the expectation then returns to KeyWord,
        // so "!Alive" becomes an inverse Alive keyword.
        FTargetTag.TagTypes tagTypes = FTargetTag.TagTypes.KeyWord;
        for (int i = 0; i < words.Length; i++)
        {
            // One object serves every attempt for this word. Each Parse call strips a leading '!'
            // again, so the inverse flag stays on whichever kind wins.
            FTargetTag fTargetTag = new FTargetTag();
            if (fTargetTag.Parse(tagTypes, words[i]))
            {
                mTags.Add(fTargetTag);
                switch (fTargetTag.TagType)
                {
                    case FTargetTag.TagTypes.KeyWord:
                        switch (fTargetTag.GetData<KeyWords>())
                        {
                            case KeyWords.Radius:
                            case KeyWords.Cone:
                            case KeyWords.Width:
                            case KeyWords.Length:
                                tagTypes = FTargetTag.TagTypes.Float;
                                break;
                            case KeyWords.Zone:
                                tagTypes = FTargetTag.TagTypes.String;
                                break;
                            case KeyWords.Alliance:
                                tagTypes = FTargetTag.TagTypes.Alliance;
                                break;
                            default:
                                tagTypes = FTargetTag.TagTypes.KeyWord;
                                break;
                        }


                        break;

                    default:
                        tagTypes = FTargetTag.TagTypes.KeyWord;
                        break;
                }
            }
            else if (fTargetTag.Parse(FTargetTag.TagTypes.Int, words[i]))
            {
                mTags.Add(fTargetTag);
            }
            else
            {
                if (!fTargetTag.Parse(FTargetTag.TagTypes.String, words[i]))
                {
                    return false;
                }
                mTags.Add(fTargetTag);
            }
        }
        return true;
    }

    public FTargetTags DeepCopy()
    {
        // The cursor is copied too, so the copy resumes at the same tag; each tag is copied
        // through FTargetTag.DeepCopy.
        FTargetTags ret = new FTargetTags();
        ret.mCurrTagIndex = mCurrTagIndex;
        for (int i = 0; i < mTags.Count; ++i)
        {
            ret.mTags.Add(mTags[i].DeepCopy());
        }

        return ret;
    }


    public void ResetCurrentTagIndex()
    {
        mCurrTagIndex = 0;
    }

    public FTargetTag Peek()
    {
        if (!HasNextTag())
        {
            return null;
        }

        // Returns the current tag without advancing; returns null once the cursor is past the end.
        return mTags[mCurrTagIndex];
    }

    public FTargetTag.TagTypes PeekType()
    {
        if (!HasNextTag())
        {
            // At the end this returns None, the same value that a tag of kind None reports.
            return FTargetTag.TagTypes.None;
        }

        return mTags[mCurrTagIndex].TagType;
    }

    public FTargetTag Take()
    {
        if (!HasNextTag())
        {
            return null;
        }

        // Advances first, then returns the tag that was current.
        mCurrTagIndex++;
        return mTags[mCurrTagIndex - 1];
    }

    public bool HasNextTag()
    {
        return mTags.Count > mCurrTagIndex;
    }

    public override string ToString()
    {
        // Example: "(KeyWord)Units,(KeyWord)Radius,(Float)5".
        return string.Join(",", mTags.Select(tag => tag.ToString()).ToArray());
    }

    #region Serialization
    public bool BinRead(FBinReader reader)
    {
        // Reads the cursor first and then the list, the same order BinWrite uses.
        mCurrTagIndex = reader.ReadInt();
        mTags = reader.ReadBinaryObjectList<FTargetTag>(false, false);

        return true;
    }
    public void BinWrite(FBinWriter writer)
    {
        writer.Write(mCurrTagIndex);
        writer.WriteBinaryObjectList<FTargetTag>(mTags, false);
    }
    public void SaveInternal(FSavegameWriter writer)
    {
        BinWrite(writer.BinWriter);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        BinRead(reader.BinReader);
    }
    #endregion

    public int CountUnitsMatching(IEnumerable<FUnit> unitsToCheck, FPlayer referencePlayer, FUnit referenceUnit, List<FSimID> targetIDs)
    {
        int ret = 0;
        foreach (var unit in unitsToCheck)
        {
            // Each unit's check starts at the first tag, whatever position the previous check
            // left; after the loop, the cursor stays wherever the last check left it.
            ResetCurrentTagIndex();
            if (unit.IsTags(referencePlayer, referenceUnit, this, targetIDs))
            {
                ret++;
            }
        }

        return ret;
    }
}
