/*
 * Holds a speaker's name, icon name and mirrorable flag read from the speaker XML; all three are
 * set by the constructor and are read-only to outside code.
 */
using UnityEngine;

public class FConversationSpeaker
{
    protected string mName = "";
    protected string mIcon = "";

    public string Name
    {
        get
        {
            return mName;
        }
    }

    public string Icon
    {
        get
        {
            return mIcon;
        }
    }

    public bool Mirrorable { get; protected set; } = true;

    public
        FConversationSpeaker(string name, string icon, bool mirrorable)
    {
        mName = name;
        mIcon = icon;
        Mirrorable = mirrorable;
    }
}
