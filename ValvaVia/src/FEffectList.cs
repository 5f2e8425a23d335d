using System.Collections.Generic;
using System.Xml;
using System;
using System.Linq;

/// <summary>
///  An ordered list of effects to be performed in XMLRead order.
/// </summary>
public class FEffectList : ISaveRef
{
    ////////////////////////////////
    // fields

    /// <summary>
    ///  The target groups that the effect list as a whole is comprised of
    /// </summary>
    protected List <FEffectList.TargetGroup> mTargetGroups = new List <FEffectList.TargetGroup>();

    ////////////////////////////////
    // Apply / Unapply

    /// <summary>
    ///     Applys the list of effects to all the effect targets
    /// </summary>
    /// <param name="context">Runtime data that may influence the effect.  Also, ouput data that can be read back to analyze the result</param>
    /// <param name="parms"></param>
    /// <param name="result">a list of targets that successfully had effects applied.  May be null if this isn't important.</param>
    /// <returns>true if all effects were applied successfully</returns>
    public bool Apply(FContext context, FSpellTargetData parms = null, List <FSimID> resultTargets = null, Func<FSimID, bool> allowFunc = null)
    {
        // Every group runs even after one fails. The &= gives false if any group returned false.
        bool returnValue = true;
        foreach (TargetGroup group in mTargetGroups) {
            returnValue &= group.Apply(context, parms, resultTargets, allowFunc);
        }
        return returnValue;
    }

    /// <summary>
    /// Applies each group straight to the given units. Groups without target tags return false, so
    /// a list with any untagged group reports false here.
    /// </summary>
    public bool ApplyUnits(FContext context, List <FUnit> units, List <FSimID> resultTargets = null, Func<FSimID, bool> allowFunc = null)
    {
        bool returnValue = true;
        foreach (TargetGroup group in mTargetGroups) {
            returnValue &= group.ApplyUnits(context, units, resultTargets, allowFunc);
        }
        return returnValue;
    }

    /// <summary>
    ///     Unapplys the list 
    /// </summary>
    /// <param name="context">Runtime data that may influence the effect.  Also, ouput data that can be read back to analyze the result</param>
    /// <param name="targets"></param>
    public void Unapply(FContext context, List <FSimID> targets)
    {
        foreach (TargetGroup group in mTargetGroups) {
            group.Unapply(context, targets);
        }
    }

    /// <summary>
    ///     Unapplys the effects to a set of entities
    /// </summary>
    /// <param name="context"></param>
    /// <param name="targets"></param>
    public void UnapplyUnits(FContext context, List <FUnit> units)
    {
        foreach (TargetGroup group in mTargetGroups) {
            group.UnapplyUnits(context, units);
        }
    }

    ////////////////////////////////
    // Data interface

    /// <summary>
    ///  Empties the effect list of results and completely resets it to an initial state, retaining allocations
    /// </summary>
    public void Clear()
    {
        mTargetGroups.Clear();
    }

    /// <summary>
    ///  Dumps effect info to a log dump function
    /// </summary>
    /// <param name="indention">The indention string for the members of this entity</param>
    /// <param name="indent">The indention string for sub-indenting</param>
    /// <param name="log">The log activity</param>
    public void Dump(string indention, string indent, Action <String> log)
    {
        foreach (TargetGroup group in mTargetGroups) {
            group.Dump(indention, indent, log);
        }
    }

    /// <summary>
    /// This appends to the existing groups rather than replacing them. Call Clear first to get an
    /// exact copy.
    /// </summary>
    public void DeepCopyInto(FEffectList copyFrom)
    {
        for (int i = 0; i < copyFrom.mTargetGroups.Count; i++) {
            mTargetGroups.Add (copyFrom.mTargetGroups[i].DeepCopy ());
        }
    }

    public FEffectList DeepCopy()
    {
        FEffectList e = new FEffectList();
        e.DeepCopyInto(this);
        return e;
    }

    /// <summary>
    /// Adds an effect to the effect list dynamically. Currently only allows the effect to be added to the first
    /// effect group, although in theory we could add group info at some point.
    /// </summary>
    /// <param name="effect">The effect to be added to the group.</param>
    public void Insert(FEffect<FContext> effect)
    {
        TargetGroup list;
        // Untagged effects go into an untagged group at the front. A new group is made whenever
        // the first group has tags, so tag filtering never applies to an inserted effect.
        if (mTargetGroups.Count == 0 || mTargetGroups[0].TargetTags.Count > 0) {
            list = new FEffectList.TargetGroup();
            mTargetGroups.Insert (0, list );
        } else {
            list = mTargetGroups[0];
        }
        // Index 0 puts the effect ahead of the others, so it runs first in its group.
        list.mEffects.Insert(0, effect);
    }

    public void Add(FEffect<FContext> effect)
    {
        TargetGroup list;
        // This mirrors Insert at the tail: it reuses the last group only when that group has no
        // tags.
        if (mTargetGroups.Count == 0 || mTargetGroups[mTargetGroups.Count - 1].TargetTags.Count > 0) {
            list = new FEffectList.TargetGroup();
            mTargetGroups.Add (list);
        } else {
            list = mTargetGroups[mTargetGroups.Count - 1];
        }
        list.mEffects.Add(effect);
    }

    public int GetNumEffects()
    {
        return mTargetGroups.Select (g => g.EffectCount).Sum ();
    }

    /// <summary>
    /// The index is global across all groups in order. With group sizes 2 and 3, index 3 maps to
    /// the second group's effect 1. Out of range returns null.
    /// </summary>
    public FEffect<FContext> GetEffect(int index)
    {
        int baseCount = 0;

        for (int i = 0; i < mTargetGroups.Count; i++) {
            TargetGroup group = mTargetGroups[i];
            int effectCount = group.EffectCount;
            if (baseCount <= index && baseCount + effectCount > index) {
                return group.GetEffect(index - baseCount);
            }
            baseCount += effectCount;
        }

        return null;
    }

    ////////////////////////////////
    // Loading

    /// <summary>
    ///  Loads the effect list from an XML node read without any extra processing from the parent (if any)
    /// </summary>
    /// <param name="root">Node element containing group of target effects</param>
    /// <returns>true if it was successfully loaded</returns>
    public bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes) {
            // if it's a normal element node, process it as an effect and add it to the list if it's valid
            if (node.NodeType == XmlNodeType.Element) {
                XmlElement rootChildElement = node as XmlElement;
                // Only Target children are read. Groups whose tag parse fails are dropped, and
                // loading still returns true.
                if (rootChildElement.Name == "Target") {
                    TargetGroup group =  new TargetGroup();            
                    if (group.LoadXml (rootChildElement)) {
                        mTargetGroups.Add (group);
                    }
                }
                // A bare Effect directly under the list is rejected, because every effect must
                // belong to a target group.
                if (rootChildElement.Name == "Effect") {
                    rootChildElement.Fail("Effects in Effect Lists must be contained within a Target element");
                }
            }
        }
        return true;
    }

    /// <summary>
    ///  Create an effect list from an XML element
    /// </summary>
    /// <param name="root">Node element</param>
    /// <returns></returns>
    public static FEffectList CreateFromXml(XmlElement root)
    {
        // Allocate basics
        FEffectList newEffectList = new FEffectList();
        if (!newEffectList.LoadXml(root)) {
            return null;
        }
        return newEffectList;
    }

    ////////////////////////////////
    // TargetGroup

    [SaveVersion(1)]
    protected class TargetGroup : ISaveRef
    {
        public FTargetTags TargetTags = new FTargetTags();
        public List <FEffect<FContext>> mEffects = new List <FEffect<FContext>>();
        public int EffectCount { get { return mEffects.Count; } }

        public FEffect<FContext> GetEffect(int index)
        {
            if (index < 0 || index >= mEffects.Count) {
                return null;
            }
            return mEffects [index];
        }

        public bool LoadXml(XmlElement root)
        {
            FEffect <FContext> e;
            // A missing Tags attribute parses as an empty tag set, which makes this an untagged
            // group.
            string tags = root.GetAttrib("Tags", "");
            if (!TargetTags.ParseTags (tags)) {
                return false;
            }
            // Populate the effect list
            foreach (var node in root.ChildNodes) {
                XmlElement tinyNode = node as XmlElement;
                if (tinyNode == null || tinyNode.Name != "Effect") {
                    continue;
                }
                // Effects that fail to create are left out, so the group can hold fewer effects
                // than the XML lists.
                e = FEffect<FContext>.CreateFromXmlNode(tinyNode);
                if (e != null) {
                    mEffects.Add(e);
                }
            }
            return true;
        }

        public bool Apply(FContext context, FSpellTargetData parms, List<FSimID> resultTargets, Func<FSimID, bool> allowFunc = null)
        {
            bool returnValue = true;
            // The pooled list is always released in the finally block, including on the early
            // return.
            var logicalIDs = FListPool<FSimID>.Get();

            try {

                // Default to using the execution unit as the source for pre-targeted effects (so following effects can reference it for relative coords)
                FUnit source = context.Source;

                // Allocate lists for ID. This current logic struggles to get logical IDs that still exist and only targets static tiles, we should probably re-write the method used here to be more accurate
                FPlayer sourcePlayer = null;
                FSimID sourceID = FSimID.Invalid;
                List<FSimID> parmsTargets = null;
                int parmsCameraID = -1;

                // Set the source and parameters if they're provided. Later I'd like to have all of these here, but for now I'm paranoically continuing to use the provided
                // caster for sourcing beases to minimize odd behavior from changing the fundamental context flow
                if (parms != null) {
                    // When parms are given, they decide the source, player, targets and camera
                    // instead of the context's caster.
                    source = parms.GetReferenceUnit(context.World);
                    sourcePlayer = parms.GetReferencePlayer(context.World);
                    sourceID = parms.SourceID;
                    parmsTargets = parms.Targets;
                    context.AttackInfo = parms.AttackInfo;
                    parmsCameraID = parms.CameraID;
                }
                else if (source != null) {
                    // If we don't have a parms then use the sim ID to find the correct IDs
                    sourcePlayer = source.Player;
                    sourceID = context.Source.SimID;
                    // This assumes a source always has a non-null Player.
                    parmsCameraID = source.Player.ID;
                }

                // Loop all the effects in the group
                TargetTags.ResetCurrentTagIndex();

                // The lookup takes context.Source before it is overwritten below. That is why the
                // reassignment comes after this call.
                context.World.GetLogicalSimIDs (context, FRandom.Generic, sourceID, sourcePlayer, context.Source, parmsTargets, TargetTags, logicalIDs);
                // Since we moved the LogicalTargetID call to above the effects application loop lower, we need to force the context back to something that
                // works until we get a chance to redo the whole process.
                context.Source = source;
                context.CameraID = parmsCameraID;

                // Apply the effects
                foreach(FEffect<FContext> e in mEffects)
                {
                    // If an effect fails to load (inside of the editor) then return
                    if (e == null) {
                        return false;
                    }
                    // If there's a tag, loop through all the logical entities found and apply the node logic to all found that match. These entities did not match the
                    // tags at instantiation time, but the targeting nodes are expected to create them as needed
                    // This is a change from the older codebase, where we apply the node logic to the logical IDs or the returned unit alike.  I'd like to not continue to do that as 
                    // the new logic for this passes parameters explicitly and having the tag replace the targeting/positional parameters complicates that and makes the logic inconsistent
                    if (TargetTags != null && TargetTags.Count > 0) {
                        for (int j = 0; j < logicalIDs.Count; j++) {
                            FSimID s = logicalIDs [j];
                            if (allowFunc == null || allowFunc(s)) {
                                if (s.IDType == FSimID.IDTypes.Unit) {
                                    // An ID of unit type whose unit no longer exists is skipped
                                    // entirely. Such a unit is not recorded as a target.
                                    context.Target = context.World.GetUnit(s.ID);
                                    if (context.Target != null) {
                                        if (!e.Apply(context)) {
                                            returnValue = false;
                                        }
                                        if (resultTargets != null) {
                                            // A unit is recorded even when its Apply fails. A
                                            // non-unit ID is recorded only when Apply succeeds.
                                            resultTargets.Add(s);
                                        }
                                    }
                                } else {
                                    // A non-unit ID runs the effect with a null target. The ID
                                    // itself is not passed through the context.
                                    context.Target = null;
                                    if (e.Apply(context) && resultTargets != null) {
                                        resultTargets.Add(s);
                                    }
                                }
                            }
                        }
                    } else {
                        // The return value is ignored here, so untagged effects never make the
                        // group report false.
                        e.Apply(context);
                    }
                }
                return returnValue;
            } finally {
                FListPool<FSimID>.Release(logicalIDs);
            }
        }

        public bool ApplyUnits(FContext context, List <FUnit> units, List <FSimID> resultTargets, Func <FSimID, bool> allowFunc = null)
        {
            if (context == null) {
                return false;
            }
            // We can only apply to units if we've got tags
            if (TargetTags == null || TargetTags.Count <= 0) {
                return false;
            }
            bool returnValue = true;

            // Get the request source for camera handling and player relativity
            FUnit source = context.Source;
            FPlayer requestPlayer = null;
            if (source != null) {
                requestPlayer = source.Player;
                // This assumes the source has a player. Without a source, the camera ID is left as
                // it was.
                context.CameraID = source.Player.ID;
            }
            
            // Loop all the effects in the group
            foreach(FEffect<FContext> e in mEffects)
            {
                // If an effect fails to load (inside of the editor) then return
                if (e == null) {
                    return false;
                }

                // Loop the units and apply this effect special path when we are applying effects directly to units
                for (int i = 0; i < units.Count; i++) {
                    FUnit u = units[i];
                    if (allowFunc == null || allowFunc(u.SimID)) {
                        // The tag cursor is reset for each unit, because IsTags advances it.
                        TargetTags.ResetCurrentTagIndex();
                        if (u.IsTags(requestPlayer, source, TargetTags, null)) {
                            context.Target = u;
                            if (!e.Apply(context)) {
                                returnValue = false;
                            }
                            if (resultTargets != null) {
                                // resultTargets collects one entry per effect and matching unit,
                                // so a unit can appear several times.
                                resultTargets.Add(u.SimID);
                            }
                        }

                    }
                }
            }

            return returnValue;
        }

        public void Unapply(FContext context, List<FSimID> targets)
        {
            foreach (FSimID t in targets)
            {
                if (t.IDType == FSimID.IDTypes.Unit) {
                    // This uses the global world, not context.World, to resolve the unit.
                    context.Target = FApp.World.GetUnit(t);
                }
                else  {
                    context.Target = null;
                }
                // Per target, every effect in the group is unapplied in apply order, not in
                // reverse.
                foreach(FEffect<FContext> e in mEffects)
                {
                    e.Unapply(context);
                }
            }
        }

        public void UnapplyUnits(FContext context, List <FUnit> targets)
        {
            foreach (FUnit t in targets)
            {
                context.Target = t;
                foreach (FEffect<FContext> e in mEffects)
                {
                    e.Unapply(context);
                }
            }
        }

        public void Dump(string indention, string indent, Action <string> log)
        {
            if (TargetTags.Count > 0) {
                log(indention + indent + "Target Tags=" + TargetTags.ToString());
            }
            else {
                log(indention + indent + "(No Target Tags)");
            }
            foreach (FEffect<FContext> effect in mEffects) {
                log(indention + indent + indent + effect.ToString());
            }
        }

        public TargetGroup DeepCopy() {
            TargetGroup g = new TargetGroup();

            for (int i = 0; i < mEffects.Count; i++) {
                g.mEffects.Add (mEffects [i].DeepCopy ());
            }
            // Tags are copied deeply, so the tags of the copy can be changed without touching the
            // original.
            g.TargetTags = TargetTags.DeepCopy();
            return g;
        }

        public void SaveInternal(FSavegameWriter writer)
        {
            writer.WriteRefList(mEffects);
            writer.WriteRef(TargetTags);
        }

        public void LoadInternal(FSavegameReader reader) {
            mEffects = reader.ReadRefList <FEffect<FContext>>();
            // Saves from version 0 hold no TargetTags, so those groups stay untagged.
            if (reader.GetVersion(typeof(TargetGroup)) >= 1) {
                TargetTags = reader.ReadRef<FTargetTags>();
            }
        }
    }

    /// <summary>
    ///  Serialize critical data
    /// </summary>
    /// <param name="writer"></param>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteRefList(mTargetGroups);
    }

    /// <summary>
    ///  Deserialize critical data
    /// </summary>
    /// <param name="reader"></param>
    public void LoadInternal(FSavegameReader reader)
    {
        mTargetGroups = reader.ReadRefList <FEffectList.TargetGroup>();
    }
}
