/*
 * Maps global tile keys to FProtoTile definitions stored per tileset. SetTilesetInfo records each
 * tileset's first global key under its file name, and GetProtoTile picks the tileset whose first
 * key is the largest not above the requested key, then looks up the key's offset inside it. The
 * Tilesets dictionary is exposed for callers to fill; nothing here adds to it.
 */
using System;
using System.Collections.Generic;

public static class FTilesetManager {
    public static Dictionary<string, Dictionary<int, FProtoTile>> Tilesets {
        get { return mTilesets; }
    }

    public static Dictionary<int, FProtoTile> GetTileset(string name) {
        if (string.IsNullOrEmpty(name)) return null;

        if (!mTilesets.ContainsKey(name)) return null;

        return mTilesets[name];
    }

    /// <summary>
    /// Stores start keys under the last '/' segment of each path with ".xml" removed, so "a/b.xml"
    /// becomes "b". A null argument clears the table, after which GetProtoTile returns null; two
    /// paths with the same file name make Dictionary.Add throw.
    /// </summary>
    public static void SetTilesetInfo(Dictionary<string, int> info) {
        if (info == null) {
            mTilesetInfo = null;
            return;
        }

        mTilesetInfo = new Dictionary<string, int>();
        foreach (var kvp in info) {
            string[] split = kvp.Key.Split('/');
            int elementIdx = 0;
            if (split.Length > 1) {
                elementIdx = split.Length - 1;
            }

            string tilesetName = split[elementIdx];
            tilesetName = tilesetName.Replace(".xml", "");
            int tilesetIndex = kvp.Value;
            mTilesetInfo.Add(tilesetName, tilesetIndex);
        }
    }

    public static FProtoTile GetProtoTile(int key) {
        if (mTilesets == null) {
            return null;
        }

        if (mTilesetInfo == null) {
            return null;
        }

        // Key 0 always means the shared empty tile.
        if (key == 0) {
            return FProtoTile.sEmpty;
        }

        FProtoTile rtn = null;


        // Example: tilesets starting at 1 and 100 with key 105 select the second, giving local key
        // 105 - 100 = 5.
        int minTilesetVal = Int32.MinValue;
        string tilesetToUse = string.Empty;
        foreach (var kvp in mTilesetInfo) {
            if (key >= kvp.Value && kvp.Value > minTilesetVal) {
                minTilesetVal = kvp.Value;
                tilesetToUse = kvp.Key;
            }
        }

        // A missing tileset, a null table or an absent local key gives null.
        foreach (var kvp in mTilesets) {
            if (kvp.Key != tilesetToUse) continue;

            if (kvp.Value == null) break;
            int tileRealKey = key - minTilesetVal;
            if (!kvp.Value.ContainsKey(tileRealKey)) break;
            rtn = kvp.Value[tileRealKey];
            break;
        }

        return rtn;
    }


    private static Dictionary<string, Dictionary<int, FProtoTile>> mTilesets = new Dictionary<string, Dictionary<int, FProtoTile>>();
    private static Dictionary<string, int> mTilesetInfo = null;
}
