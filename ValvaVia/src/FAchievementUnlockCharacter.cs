/*
 * Achievement that resolves a named player character when it is loaded and reports completion when
 * that character is later unlocked.
 */
using System.Xml;

using ValvaVia;


public class FAchievementUnlockCharacter : FAchievement
{
  public FProtoPlayerCharacter ProtoCharacter { get; protected set; }


  public override bool LoadXmlInternal(XmlElement root)
  {
    string characterName = root.GetAttrib("CharacterName");
    if (string.IsNullOrEmpty(characterName))
    {
      root.Fail("No CharacterName specified");
      return false;
    }

    // The character is looked up once at load, so the handler only compares it against the
    // unlocked one.
    ProtoCharacter = FMeta.PlayerCharacterManager.GetProtoPlayerCharacterByName(characterName);
    if (ProtoCharacter == null)
    {
      root.Fail("ProtoQuest " + characterName + " does not exist");
      return false;
    }

    // Subscribed only after the name resolves.
    FPlayerMeta.AddOnPlayerCharacterUnlocked(OnCharacterUnlocked);

    return true;
  }

  /// <summary>
  /// Any other unlocked character is ignored.
  /// </summary>
  protected void OnCharacterUnlocked(ValvaVia.FProtoPlayerCharacter unlockedProtoCharacter)
  {
    if (ProtoCharacter != unlockedProtoCharacter)
      return;   // not the character we're looking for

    FAchievementManager.Complete(this);
  }
}
