/*
 * Loads conversation trees from XML resources into a name-keyed dictionary, keeps a separate
 * speaker registry, and restores per-line play counts from the current save game. Every
 * conversation loader funnels into ParseConversationNode, which keeps the first conversation
 * registered under a name. CreateFromFile treats its argument as a Resources folder in which each
 * text asset is one conversation named after the asset. LoadFromDirectory and
 * LoadConversationsFromFile instead read files holding several Conversation elements named by
 * their Name attribute. Lookups return null for empty or unknown names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class FConversationManager
{
    protected Dictionary<string, FConversation> mConversations = new Dictionary<string, FConversation>();
    protected Dictionary<string, FConversationSpeaker> mSpeakers = new Dictionary<string, FConversationSpeaker>();

    /// <summary>
    /// Resources folder stored by LoadConversationXml and read by LoadConversationFiles.
    /// </summary>
    protected string mDirectoryName;

    public Dictionary<string, FConversation> Conversations
    {
        get
        {
            return mConversations;
        }
    }

    public Dictionary<string, FConversationSpeaker> Speakers
    {
        get
        {
            return mSpeakers;
        }
    }

    public static FConversationManager CreateFromFile(string filename)
    {
        FConversationManager manager = new FConversationManager();
        // The load result is ignored, so the manager is returned even when the folder yields
        // nothing.
        manager.LoadConversationXml(filename);
        return manager;
    }

    protected bool LoadConversationXml(string directoryName)
    {
        mDirectoryName = directoryName;

        return LoadConversationFiles();
    }

    protected bool LoadConversationFiles()
    {
        TextAsset[] textAssets = Resources.LoadAll<TextAsset>(mDirectoryName);
        for (int i = 0; i < textAssets.Length; i++)
        {
            TextAsset textAsset = textAssets[i];

            // Load the file xml
            XmlElement root = FUtil.ParseXmlAsset(textAsset);
            // Assets that FUtil.ParseXmlAsset does not turn into an element are skipped.
            if (root == null)
            {
                continue;
            }

            // The asset name becomes the conversation name, so the root element needs no Name
            // attribute.
            ParseConversationNode(textAsset.name, root);
        }

        return true;
    }

    public void LoadFromDirectory(string directoryName)
    {
        TextAsset[] textAssets = Resources.LoadAll<TextAsset>(directoryName);
        for (int i = 0; i < textAssets.Length; i++)
        {
            TextAsset textAsset = textAssets[i];

            // Load the file xml
            XmlElement root = FUtil.ParseXmlAsset(textAsset);
            if (root == null)
            {
                continue;
            }

            // Iterate through each child node of the root
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                XmlElement element = node as XmlElement;

                if (element.Name == "Conversation")
                {
                    // An empty set name makes ParseConversationNode take the name from the
                    // element's Name attribute instead.
                    ParseConversationNode("", element);
                }
            }
        }
    }

    public void LoadConversationsFromFile(string filepath)
    {
        // Load the file xml
        XmlElement root = FUtil.LoadXmlAsset(filepath);
        if (root == null)
        {
            return;
        }

        // Iterate through each child node of the root
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = node as XmlElement;

            if (element.Name == "Conversation")
            {
                ParseConversationNode("", element);
            }
        }
    }

    public FConversation ParseConversationNode(string setName, XmlElement root)
    {
        if (string.IsNullOrEmpty(setName))
        {
            setName = root.GetAttrib("Name", "");
            if (string.IsNullOrEmpty(setName))
            {
                return null;
            }
        }

        // The first conversation registered under a name wins; a later one with the same name is
        // dropped and null is returned.
        if (mConversations.ContainsKey(setName))
        {
            return null;
        }

        // Create the conversation
        FConversation conversation = new FConversation(setName);
        // A conversation whose LoadXml fails is not registered.
        if (!conversation.LoadXml(root))
        {
            return null;
        }

        mConversations.Add(setName, conversation);

        return conversation;
    }

    public void ResetDialogueProgressFromSave()
    {
        // Counts are zeroed first so that lines missing from the save end at zero rather than
        // keeping stale values.
        foreach (FConversation conversation in mConversations.Values)
        {
            conversation.ResetProgress();
        }

        LoadSaveData();
    }

    public bool LoadSaveData()
    {
        // Without a current save game nothing is restored and false is returned.
        if (!FFateSaveGameManager.HaveCurrentGame)
        {
            return false;
        }

        foreach (string conversationResult in FFateSaveGameManager.CurrentGame.Campaign.ConversationLineExecutes)
        {
            string[] conversationResultParts = conversationResult.Split('|');
            // Entries are expected as conversation|line|count; an entry with a different part
            // count, an unknown conversation or line, or a non-integer count is skipped.
            if (conversationResultParts.Length == 3)
            {
                FConversation c = GetConversation(conversationResultParts[0]);
                if (c != null)
                {
                    FConversationLine convLine = c.GetLineByName(conversationResultParts[1]);
                    if (convLine != null)
                    {
                        int executeCount = -1;
                        if (int.TryParse(conversationResultParts[2], out executeCount))
                        {
                            convLine.ExecuteCount = executeCount;
                        }
                    }
                }
            }
        }

        return true;
    }

    public void LoadSpeakers(string filepath)
    {
        // Load the file xml
        XmlElement root = FUtil.LoadXmlAsset(filepath);
        if (root == null)
        {
            return;
        }

        // Iterate through each child node of the root
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = node as XmlElement;

            if (element.Name == "Speaker")
            {
                string name = element.GetAttrib("Name");
                string iconName = element.GetAttrib("Icon");
                bool mirrorable = element.GetAttrib("Mirrorable", true);

                FConversationSpeaker speaker = new FConversationSpeaker(name, iconName, mirrorable);
                // Dictionary.Add throws on a duplicate speaker name, unlike conversations, which
                // keep the first.
                mSpeakers.Add(speaker.Name, speaker);
            }
        }
    }

    public FConversation GetConversation(string conversationName)
    {
        if (string.IsNullOrEmpty(conversationName))
        {
            return null;
        }

        FConversation line;
        // Returns null rather than throwing for unknown names; GetLine and LoadSaveData rely on
        // that.
        if (!mConversations.TryGetValue(conversationName, out line))
        {
            return null;
        }

        return line;
    }

    public FConversationSpeaker GetSpeaker(string speakerName)
    {
        if (string.IsNullOrEmpty(speakerName))
        {
            return null;
        }

        FConversationSpeaker speaker;
        if (!mSpeakers.TryGetValue(speakerName, out speaker))
        {
            return null;
        }

        return speaker;
    }

    public FConversationLine GetLine(string conversationName, string lineName)
    {
        FConversation conversationSet = GetConversation(conversationName);
        if (conversationSet == null)
        {
            return null;
        }

        return conversationSet.GetLineByName(lineName);
    }

    public bool GetLines(string conversationName, List<FConversationLine> lines)
    {
        // Find the right set
        FConversation conversationSet = GetConversation(conversationName);
        if (conversationSet == null)
        {
            return false;
        }

        // Lines are appended to the caller's list without clearing it; false means the
        // conversation was not found.
        foreach (FConversationLine line in conversationSet.Lines)
        {
            lines.Add(line);
        }

        return true;
    }
}
