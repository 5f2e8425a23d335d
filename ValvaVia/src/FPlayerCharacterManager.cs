/*
 * Holds the playable character definitions loaded from Character elements and tracks which of them
 * are player 1 and player 2. LoadXml empties the list and parses each element through
 * LoadCharacterXml, which appends only characters whose own parse succeeds. SetInitialPlayers then
 * marks slots by name, and GetInitialPlayer finds a character by slot. All lookups are linear
 * scans that compare names case-sensitively.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml;

public class FPlayerCharacterManager
{
    protected string mFilename;
    public List<ValvaVia.FProtoPlayerCharacter> ProtoPlayerCharacters { get; protected set; } = new List<ValvaVia.FProtoPlayerCharacter>();

    public FPlayerCharacterManager()
	{
	}

    public bool LoadXml(XmlElement root)
    {
        ProtoPlayerCharacters.Clear();

        bool result = true;
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = (XmlElement)child;
                if (element.Name == "Character")
                {
                    if (LoadCharacterXml(element) == null)
                    {
                        result = false;
                        break;
                    }
                }        
            }
        }

        return result;
    }
    public ValvaVia.FProtoPlayerCharacter LoadCharacterXml(XmlElement child)
    {
        ValvaVia.FProtoPlayerCharacter playerCharacter = new ValvaVia.FProtoPlayerCharacter();
        if (playerCharacter == null)
            return null;

        if(playerCharacter.LoadXml(child))
            ProtoPlayerCharacters.Add(playerCharacter);
        else
            FCoreUtil.Error("Error loading Player Character name '" + playerCharacter.Name + "'.");

        return playerCharacter;
    }

    /// <summary>
    /// Returns the first character whose InitialPlayer equals which, or null if none does.
    /// </summary>
    public ValvaVia.FProtoPlayerCharacter GetInitialPlayer(int which)
    {
        if (ProtoPlayerCharacters == null)
            return null;

        for (int i = 0; i < ProtoPlayerCharacters.Count; ++i)
        {
            if (ProtoPlayerCharacters[i].InitialPlayer == which)
                return ProtoPlayerCharacters[i];
        }
        return null;
    }

    /// <summary>
    /// Every character is given a slot: 1, 2, or -1 for neither. Because the first test wins,
    /// passing the same name twice gives that character slot 1, and GetInitialPlayer(2) then
    /// returns null. Afterwards, GetInitialPlayer(-1) returns the first character that matched
    /// neither name.
    /// </summary>
    public void SetInitialPlayers(string player1, string player2)
    {
        if (ProtoPlayerCharacters == null)
            return;

        for (int i = 0; i < ProtoPlayerCharacters.Count; i++)
        {
            if (ProtoPlayerCharacters[i].Name == player1)
            {
                ProtoPlayerCharacters[i].SetInitialPlayer(1);
            }
            else if (ProtoPlayerCharacters[i].Name == player2)
            {
                ProtoPlayerCharacters[i].SetInitialPlayer(2);
            }
            else
            {
                ProtoPlayerCharacters[i].SetInitialPlayer(-1);
            }
        }
    }

    /// <summary>
    /// Returns the first match, so duplicate names resolve to the character loaded earlier.
    /// </summary>
    public ValvaVia.FProtoPlayerCharacter GetProtoPlayerCharacterByName(string name)
    {
        if (ProtoPlayerCharacters == null || string.IsNullOrEmpty(name))
            return null;

        for (int i = 0; i < ProtoPlayerCharacters.Count; i++)
        {
            if (ProtoPlayerCharacters[i].Name == name)
                return ProtoPlayerCharacters[i];
        }
        return null;
    }

    /// <summary>
    /// Uses the same scan as GetProtoPlayerCharacterByName, but only reports whether a match
    /// exists.
    /// </summary>
    public bool IsValidPlayerCharacter(string name)
    {
        if (ProtoPlayerCharacters == null || string.IsNullOrEmpty(name))
            return false;

        for (int i = 0; i < ProtoPlayerCharacters.Count; i++)
        {
            if (ProtoPlayerCharacters[i].Name == name)
                return true;
        }
        return false;
    }
}
