/*
 * Saves the current game, optionally flashing an autosave indicator first. `ShowIcon` defaults to
 * true and can be turned off in XML. The save runs even without a context or world.
 */
using System.Xml;
using UnityEngine;

public class FEffectSaveGame : FEffect<FContext>
{
    public bool ShowIcon = true;

    public FEffectSaveGame()
    {
    }

    public override bool LoadXml( XmlElement root )
    {
        if( !base.LoadXml( root ) )
            return false;

        ShowIcon = root.GetAttrib( "ShowIcon", ShowIcon );
        return true;
    }

    protected override void DeepCopyData( FEffect<FContext> effect )
    {
        base.DeepCopyData( effect );
        ((FEffectSaveGame)effect).ShowIcon = ShowIcon;
    }

    public override bool Apply( FContext context )
    {
        if( ShowIcon )
        {
            // Null-conditional calls skip the icon when there is no world or visual page, without
            // blocking the save.
            FApp.World?.PageVisWorld?.ShowAutosaved();
        }

        FFateSaveGameManager.SaveCurrentGame( -1 );

        return true;
    }
}
