/*
 * Shows an OK dialog on the HUD with a title and detail text. Each is stored as a localization
 * string ID and resolved through FLoc only when the effect applies.
 */
using System.Xml;

// when we want an "OK" dialog to open up
public class FEffectOpenOkDialog : FEffect<FContext>
{
    public string TitleStringID { get; set; }
    public string DetailStringID { get; set; }

    public override bool LoadXml(XmlElement root)
    {
        TitleStringID = root.GetAttrib("TitleStringID", TitleStringID);
        DetailStringID = root.GetAttrib("DetailStringID", DetailStringID);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectOpenOkDialog rhs = (FEffectOpenOkDialog)effect;
        rhs.TitleStringID = this.TitleStringID;
        rhs.DetailStringID = this.DetailStringID;
    }

    public override bool Apply(FContext context)
    {
        if (FApp.HUD == null)
        {
            return false;
        }

        // Both IDs must be non-empty; a dialog with only one of them is never opened.
        if (string.IsNullOrEmpty(TitleStringID) || string.IsNullOrEmpty(DetailStringID))
        {
            return false;
        }

        // The remaining dialog arguments are passed as null.
        FApp.HUD.OpenOkDialog(FLoc.GetString(TitleStringID), FLoc.GetString(DetailStringID), null, null, null);
        return true;
    }
}
