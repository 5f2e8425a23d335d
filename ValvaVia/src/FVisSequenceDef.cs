/*
 * Parses visual sequence definitions from XML into a static registry keyed by name, and resolves
 * brace macros inside them. Each FVisSequenceDef holds weighted FVisSequence entries of sequence
 * tags, Define key/value pairs and nested defs. A def naming a Parent that is already registered
 * starts as a deep copy of it, so a parent must load first, either in an earlier file or earlier
 * in the same one. One parse path is LoadXml with DeepCopy; the other pairs GenericData's LoadXml2
 * with the HandleSubElement and SetProperty overrides and DeepCopy2. Define lookup walks outward
 * from a def through OuterDef.
 */
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// These are element names; VisualSequenceDefConsts and VisualSequenceConst hold the attribute
/// names for SequenceDef and Sequence elements, which also serve as the SetProperty keys.
/// </summary>
static public class VisualSequenceConsts {
    public const string Sequence = "Sequence";
    public const string SequenceDef = "SequenceDef";
    public const string Define = "Define";
}
static public class VisualSequenceDefConsts {
    public const string Name = "Name";
    public const string Time = "Time";
    public const string Parent = "Parent";
}

static public class VisualSequenceConst {
    public const string Weight = "Weight";
    public const string Behaviour = "SeqBehaviour";
}

public class FVisSequenceDefManager : GenericData {
    protected static List<string> mSequenceDefFilenames = new List<string>(); // Use a list so the order isn't random.
    public static List<string> SequenceDefFilenames { get { return mSequenceDefFilenames;} }


    protected static Dictionary<string, FVisSequenceDef> mFVisSequenceDefs = new Dictionary<string, FVisSequenceDef>();

    /// <summary>
    /// Clears only the defs; the registered filenames stay for the next LoadSequenceDefs.
    /// </summary>
    static protected void Clear() {
        mFVisSequenceDefs.Clear();
    }

    static public void AddSequenceDefs(string name) {
        // Only records the filename; nothing is parsed until LoadSequenceDefs runs.
        mSequenceDefFilenames.Add(name);
    }

    static public bool LoadSequenceDefs() {
        // The registry is rebuilt from scratch and files load in the order they were registered,
        // so a later file can name parents from an earlier one. The first file that cannot be
        // loaded, or that fails to parse, stops the loop and leaves the registry partly filled.
        Clear();
        foreach(var filename in mSequenceDefFilenames) {
            XmlElement root = FUtil.LoadXmlAsset(filename);
            if (root == null) {
                return false;
            }
            if (new FVisSequenceDefManager().LoadXml2(root, null) == false) {
                return false;
            }
        }
        return true;
    }
    
    static public bool LoadXml(XmlElement root) {
        foreach (XmlNode subNode in root.ChildNodes) {
            // A Parent that is empty or not yet registered gives a fresh def with nothing
            // inherited.
            if (subNode.NodeType != XmlNodeType.Element || subNode.Name != VisualSequenceConsts.SequenceDef) {
                continue;
            }


            FVisSequenceDef newDef = null;
            string parentName = (subNode as XmlElement).GetAttrib(VisualSequenceDefConsts.Parent);

            FVisSequenceDef parent = null;

            if (string.IsNullOrEmpty(parentName) == false && mFVisSequenceDefs.TryGetValue(parentName, out parent)) {
                newDef = parent.DeepCopy();
            } else {
                newDef = new FVisSequenceDef();
            }

            // A def that fails to load is skipped, and Dictionary.Add throws if its name is
            // already registered; the method itself always returns true.
            if (newDef.LoadXml(subNode as XmlElement, parent, null) == false) {
                continue;
            }
            mFVisSequenceDefs.Add(newDef.Name, newDef);
        }
        return true;
    }

    static public FVisSequenceDef GetSequenceDef(string name) {
        FVisSequenceDef visSequenceDef;
        if (mFVisSequenceDefs.TryGetValue(name, out visSequenceDef)) {
            return visSequenceDef;
        }
        return null;
    }

    /// <summary>
    /// Every child element passed here is parsed as a def, whatever its tag. A failed LoadXml2
    /// returns false, and a duplicate name throws from Dictionary.Add.
    /// </summary>
    public override bool HandleSubElement(XmlElement childElement, IResolveDefines defineResolver) {

        FVisSequenceDef newDef = null;
        string parentName = childElement.GetAttrib(VisualSequenceDefConsts.Parent);

        FVisSequenceDef parent = null;

        if (string.IsNullOrEmpty(parentName) == false && mFVisSequenceDefs.TryGetValue(parentName, out parent)) {
            newDef = parent.DeepCopy2() as FVisSequenceDef;
        } else {
            newDef = new FVisSequenceDef();
        }

        if (newDef.LoadXml2(childElement, parent) == false) {
            return false;
        }
        mFVisSequenceDefs.Add(newDef.Name, newDef);

        return true;
    }
}

public class FVisSequenceDef : GenericData, IResolveDefines {
    protected string mName = null;
    public string Name { get { return mName; } }

    protected string mParent = null;
    public string Parent { get { return mParent; } }

    public List<FVisSequence> Sequences = new List<FVisSequence>();
    private bool firstSequence = true; // this is used to clear the default sequence we copy from
    /// <summary>
    /// The sum of Weight over Sequences; for example, weights 1 and 3 give 4.
    /// </summary>
    public float TotalWeight = 0f;

    /// <summary>
    /// ResolveDefines looks keys up with their braces included, such as {Fx}, so a Define's Key has
    /// to be written the same way to match.
    /// </summary>
    public Dictionary<string, string> XMLDefines = new Dictionary<string, string>();
    protected float mTime = 0;
    public float Time { get { return mTime; } }

    /// <summary>
    /// The def this one is nested in, and the fallback that LookupDefine uses for keys not found
    /// here.
    /// </summary>
    public FVisSequenceDef OuterDef = null;
    public FVisSequenceDef ParentDef = null;

    /// <summary>
    /// Nested defs keyed by name; a later nested def with the same name replaces the earlier one.
    /// </summary>
    public Dictionary<string, FVisSequenceDef> SubSequences = new Dictionary<string, FVisSequenceDef>();


    public bool LoadXml(XmlElement root, FVisSequenceDef parent, FVisSequenceDef outerDef) {
        // A missing Name fails the load before anything else is read.
        mName = root.GetAttrib(VisualSequenceDefConsts.Name);
        if (mName == null)
            return false;

        mParent = root.GetAttrib(VisualSequenceDefConsts.Parent);

        root.GetAttrib(VisualSequenceDefConsts.Time, this, ref mTime);
        
        foreach (XmlNode subNode in root.ChildNodes) {
            if (subNode.NodeType != XmlNodeType.Element) {
                continue;
            }

            XmlElement subElem = subNode as XmlElement;
            if (subNode.Name == VisualSequenceConsts.Sequence) {
                // The first Sequence child discards the sequences inherited from a copied parent
                // instead of appending to them. A parent with weights 1 and 2 and a child that
                // declares one Sequence of weight 5 ends with one sequence and a TotalWeight of 5;
                // with no Sequence child, the copy keeps both sequences and 3.
                if (firstSequence) {
                    firstSequence = false;
                    TotalWeight = 0;
                    Sequences.Clear();
                }
                FVisSequence sequence = new FVisSequence();
                // A sequence that fails LoadXml is left out without failing the def.
                if (sequence.LoadXml(subNode as XmlElement, this)) {
                    Sequences.Add(sequence);
                    TotalWeight += sequence.Weight;
                }
            } else if (subNode.Name == VisualSequenceConsts.Define) {

                string key = subElem.GetAttribute("Key");
                string value = subElem.GetAttribute("Value");
                // A repeated Key overwrites the earlier value.
                XMLDefines[key] = value;
            } else if (subNode.Name == VisualSequenceConsts.SequenceDef) {
                string name = subElem.GetAttrib(VisualSequenceDefConsts.Name);
                FVisSequenceDef newSeq = new FVisSequenceDef();
                FVisSequenceDef parentSeq = null;
                // A nested def inherits from the parent's nested def of the same name, if there is
                // one. Its OuterDef points at this def, so its macros fall back to this def's
                // defines; its load result is not checked.
                if (parent != null && parent.SubSequences.ContainsKey(name)) {
                    parentSeq = parent.SubSequences[name];
                    newSeq = parentSeq.DeepCopy();
                }
                newSeq.OuterDef = this;
                newSeq.LoadXml(subElem, parentSeq, this);
                this.SubSequences[newSeq.Name] = newSeq;
            }
        }
        return true;
    }

    public override bool SetProperty(string propName, string value) {
        switch (propName) {
            case VisualSequenceDefConsts.Name: {
                    mName = value;
                }
                break;
            case VisualSequenceDefConsts.Parent: {
                    mParent = value;
                }
                break;
            case VisualSequenceDefConsts.Time: {
                    // A failed parse sets mTime to 0, because TryParseFloat writes the default.
                    FParse.TryParseFloat(value, out mTime, 0.0f);
                }
                break;
            default: {
                    return false;
                }
        }
        return true;
    }

    public override bool HandleSubElement(XmlElement childElement, IResolveDefines defineResolver) {
        if(childElement.Name == VisualSequenceConsts.Sequence) {
            if (firstSequence) {
                firstSequence = false;
                TotalWeight = 0;
                Sequences.Clear();
            }
            FVisSequence sequence = new FVisSequence();
            // Unlike LoadXml, a Sequence that fails to parse fails the whole element.
            if (sequence.LoadXml2(childElement, this) == false) { return false; }
            Sequences.Add(sequence);
            TotalWeight += sequence.Weight;
        } else if (childElement.Name == VisualSequenceConsts.Define) {
            string key = childElement.GetAttribute("Key");
            string value = childElement.GetAttribute("Value");
            XMLDefines[key] = value;
        } else if (childElement.Name == VisualSequenceConsts.SequenceDef) {
            string name = childElement.GetAttrib(VisualSequenceDefConsts.Name);
            FVisSequenceDef newSeq = new FVisSequenceDef();
            // Inheritance here comes from mParentDef rather than a parameter. The nested copy
            // receives the matching nested def of mParentDef, so deeper levels keep inheriting.
            if (mParentDef != null && mParentDef.SubSequences.ContainsKey(name)) {
                newSeq = mParentDef.SubSequences[name].DeepCopy2() as FVisSequenceDef;
            }
            newSeq.OuterDef = this;
            newSeq.mParentDef = mParentDef != null ? mParentDef.GetSubSequenceDef(name) : null;
            newSeq.LoadXml2(childElement, this);
            this.SubSequences[newSeq.Name] = newSeq;
        }
        // Elements with any other name are accepted and ignored.
        return true;
    }

    /// <summary>
    /// Set on nested defs by HandleSubElement to the parent's matching nested def; null means
    /// nothing is inherited.
    /// </summary>
    public FVisSequenceDef mParentDef = null;

    public override GenericData DeepCopy2() {
        FVisSequenceDef def = base.DeepCopy2() as FVisSequenceDef;
        // The flag is reset so that the copy's first Sequence child again replaces the inherited
        // list. Sequences, defines and nested defs get fresh containers, so edits to the copy do
        // not reach the source.
        def.firstSequence = true;
        def.Sequences = new List<FVisSequence>();

        for (int i = 0; i < Sequences.Count; ++i) {
            FVisSequence seq = Sequences[i].DeepCopy2() as FVisSequence;
            def.Sequences.Add(seq);
        }

        def.XMLDefines = new Dictionary<string, string>();
        foreach (var item in XMLDefines) {
            def.XMLDefines[item.Key] = item.Value;
        }

        def.SubSequences = new Dictionary<string, FVisSequenceDef>();
        foreach (var item in SubSequences) {
            def.SubSequences[item.Key] = item.Value.DeepCopy2() as FVisSequenceDef;
        }

        return def;
    }

    /// <summary>
    /// Example: "pre{Fx}post" looks up "{Fx}" and returns "pre" + value + "post". If another '{'
    /// follows the first macro, the whole result is resolved again, substituted text included;
    /// after a "{$" macro, only the text that follows it is resolved.
    /// </summary>
    public string ResolveDefines(string value) {
        // Brace will encompass the entire { ... } part, including the braces in 
        // the string 
        int startBrace = value.IndexOf('{');
        if (startBrace == -1) {
            return value;
        }
        int endBrace = value.IndexOf('}');
        if (endBrace == -1) {
            return value;
        }

        // macroFullName keeps its braces, for example {Fx}, and that is the exact key LookupDefine
        // receives.
        string macroFullName = value.Substring(startBrace, 1 + endBrace - startBrace);
        // When a macro is found nowhere, LookupDefine returns null and the concatenation treats it
        // as empty, so "a{X}b" becomes "ab".
        string replacementValue = LookupDefine(macroFullName) + value.Substring(endBrace + 1, value.Length - (endBrace + 1));

        if (startBrace > 0) {
            replacementValue = value.Substring(0, startBrace) + replacementValue;
        }

        // The search for another brace starts only after the first closing brace.
        startBrace = value.IndexOf('{', endBrace);

        if (startBrace >= 0) {
            if (macroFullName[1] == '$') {
                replacementValue = value.Substring(0, endBrace + 1) + ResolveDefines(value.Substring(endBrace + 1));
            } else {
                replacementValue = ResolveDefines(replacementValue);
            }
        }
        return replacementValue;
    }

    public string LookupDefine(string key) {
        string ret = "";

        // A macro starting with {$ is returned unchanged, braces and all, so "{$x}" stays as
        // literal text.
        if (key[1] == '$') {
            return key;
        }

        // A key missing here is searched for in each enclosing OuterDef in turn; if it is missing
        // everywhere, the result is null.
        if (!this.XMLDefines.TryGetValue(key, out ret)) {
            if (this.OuterDef != null) {
                ret = OuterDef.LookupDefine(key);
            }
        }
        return ret;
    }

    // There's a convoluted relationship between using parents for Visual defs and sequences.
    // So we just copy.  Yeah it's wasteful.. don't care.
    public FVisSequenceDef DeepCopy() {
        FVisSequenceDef def = new FVisSequenceDef();
        def.mName = mName;
        def.mParent = this.mParent;
        def.mTime = this.mTime;
        def.TotalWeight = this.TotalWeight;
        // OuterDef is copied as a reference, not cloned, so copied nested defs still point to the
        // source's outer def until parsing reassigns it; mParentDef is not copied, and
        // firstSequence starts out true.
        def.OuterDef = this.OuterDef;
        def.Sequences = new List<FVisSequence>();

        for(int i = 0; i < Sequences.Count; ++i) {
            FVisSequence seq = Sequences[i].DeepCopy();
            def.Sequences.Add(seq);
        }

        def.XMLDefines = new Dictionary<string, string>();
        foreach(var item in XMLDefines) {
            def.XMLDefines[item.Key] = item.Value;
        }

        def.SubSequences = new Dictionary<string, FVisSequenceDef>();
        foreach (var item in SubSequences) {
            def.SubSequences[item.Key] = item.Value.DeepCopy();
        }

        return def;
    }

    public FVisSequenceDef GetSubSequenceDef(string name) {
        FVisSequenceDef def = null;
        // Returns null when no nested def has that name.
        SubSequences.TryGetValue(name, out def);
        return def;
    }
}

public class FVisSequence : GenericData {
    protected int mWeight = 1;
    public int Weight { get { return mWeight; } }

    public string mSeqBehaviour = "";
    public string SeqBehaviour { get { return mSeqBehaviour; } }
public List<FSeqTag> mSequenceTags = new List<FSeqTag>();
    
    public bool LoadXml(XmlElement root, FVisSequenceDef parent) {

        // Weight defaults to 1 when the attribute is absent.
        mWeight = root.GetAttrib(VisualSequenceConst.Weight, 1);

        mSeqBehaviour = root.GetAttribStr(VisualSequenceConst.Behaviour,parent);

        bool firstTag = true;

        foreach (XmlNode subNode in root.ChildNodes) {
            if (subNode.NodeType != XmlNodeType.Element) {
                continue;
            }
            FSeqTag seqTag = FSeqTag.CreateFromXml(subNode as XmlElement, parent);
            if (seqTag != null) {
                // The list is cleared only when the first tag is created, so an element with no
                // valid tags leaves the existing tags in place; elements that
                // FSeqTag.CreateFromXml rejects are skipped.
                if (firstTag) {
                    firstTag = false;
                    mSequenceTags.Clear();
                }
                mSequenceTags.Add(seqTag);
            }
        }
        return true;
    }

    public FVisSequence DeepCopy() {
        FVisSequence seq = new FVisSequence();
        seq.mWeight = this.mWeight;
        seq.mSeqBehaviour = this.mSeqBehaviour;
        // Each tag is copied, so the copy's list and tags can change without touching the source.
        seq.mSequenceTags = new List<FSeqTag>();
        for (int i = 0; i < mSequenceTags.Count; ++i) {
            FSeqTag newTag = mSequenceTags[i].DeepCopy();
            seq.mSequenceTags.Add(newTag);
        }
        return seq;
    }

    public override GenericData DeepCopy2() {
        FVisSequence seq = base.DeepCopy2() as FVisSequence;
        // The result of base.DeepCopy2 gets its own list of tag copies, so no FSeqTag is shared
        // with the source.
        seq.mSequenceTags = new List<FSeqTag>();
        for (int i = 0; i < mSequenceTags.Count; ++i) {
            FSeqTag newTag = mSequenceTags[i].DeepCopy2() as FSeqTag;
            seq.mSequenceTags.Add(newTag);
        }
        return seq;
    }

    public override bool SetProperty(string propName, string value) {
        switch(propName) {
            case VisualSequenceConst.Weight: {
                    // A non-numeric Weight sets 0, because int.TryParse writes 0 on failure; for
                    // example, "x" gives 0 and adds nothing to TotalWeight.
                    int.TryParse(value, out mWeight);
                }
                break;
            case VisualSequenceConst.Behaviour: {
                    mSeqBehaviour = value;
                }
                break;
            default: {
                    return false;
                }
        }

        return true;
    }

    public override void OnStartElementParse() {
        // Empties the tag list, so tags copied by DeepCopy2 are not kept alongside the ones parsed
        // afterwards.
        mSequenceTags.Clear();
    }

    public override bool HandleSubElement(XmlElement childElement, IResolveDefines defineResolver) {
        // A child that yields no tag returns false, rather than being skipped as it is in LoadXml.
        FSeqTag seqTag = FSeqTag.CreateFromXml2(childElement, defineResolver);
        if (seqTag != null) {
            mSequenceTags.Add(seqTag);
            return true;
        }
        return false;
    }
}
