/*
 * Pairs a simulation id with a tag id taken from a shared table that numbers tag strings in
 * first-seen order.
 */
using System.Collections.Generic;

using UnityEngine;

public class FVisEvent {
    private static Dictionary<string, int> mEventTags = new Dictionary<string, int>();

    public FSimID SimID;
    public int TagID;

    public const int cInvalidTag = -1;

    public FVisEvent(FSimID id, string tag) {
        SimID = id;
        TagID = GetVisEventID(tag);
    }

    public FVisEvent() {}

    public static int GetVisEventID(string tag) {
        int id;
        if (!mEventTags.TryGetValue(tag, out id)) {
            // For example "hit" gets 0, "die" gets 1, and "hit" again returns 0.
            id = mEventTags.Count;
            mEventTags[tag] = id;
        }

        return id;
    }

}
