/*
 * Effect that opens a dialog for a unit through FApp.PageWorld, using the style, conversation,
 * string entry, bubble docking, duration and color read from XML. Apply picks the speaking unit by
 * unique name first, then falls back to the context's source and then its target. If no unit is
 * found, nothing is shown and Apply returns false.
 */
using System.Xml;
using OuterDock = FNode.OuterDock;

public class FEffectShowDialog : FEffect<FContext>    
{   
    #region Instance Properties
    public FPageWorld.DialogStyles DialogStyle;
    public string SourceUnit;
    public string ConversationName;
    public string StringEntryID;
    public OuterDock TextBubbleDocking;
    public float Duration;   
    public string Color = "";
    #endregion

    public FEffectShowDialog()
    {
        DialogStyle         = FPageWorld.DialogStyles.TextBubble;
        SourceUnit          = "";
        ConversationName    = "";
        StringEntryID       = "";
        TextBubbleDocking   = OuterDock.Max;
        // A Duration of -1 is the default when the XML gives none; it is passed to ShowDialog
        // unchanged.
        Duration            = -1.0f;
        this.Color          = "";
    }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion

        this.SourceUnit         = root.GetAttrib("SourceUnit", this.SourceUnit);
        this.ConversationName   = root.GetAttrib("ConversationName", this.ConversationName);
        this.StringEntryID      = root.GetAttrib("StringEntryID", this.StringEntryID);

        // DialogStyle and TextBubbleDocking are overwritten only when their attribute parses as an
        // enum value. A missing or misspelled value keeps the constructor defaults of TextBubble
        // and OuterDock.Max.
        string dialogStyleStr = root.GetAttrib("DialogStyle", "");
        FPageWorld.DialogStyles dialogStyle = FPageWorld.DialogStyles.TextBubble;
        if (FEnum.TryParse(dialogStyleStr, ref dialogStyle)) { this.DialogStyle = dialogStyle; }

        string textBubbleDockingStr = root.GetAttrib("TextBubbleDocking", "");
        OuterDock dock = OuterDock.Max;
        if (FEnum.TryParse(textBubbleDockingStr, ref dock)) { this.TextBubbleDocking = dock; }
        
        this.Duration = root.GetAttrib("Duration", this.Duration);

		this.Color = root.GetAttrib("Color", this.Color);

		return true;        
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectShowDialog EffectShowDialog = (FEffectShowDialog)effect;
        EffectShowDialog.DialogStyle        = DialogStyle;
        EffectShowDialog.SourceUnit         = SourceUnit;
        EffectShowDialog.ConversationName   = ConversationName;
        EffectShowDialog.StringEntryID      = StringEntryID;
        EffectShowDialog.TextBubbleDocking  = TextBubbleDocking;
        EffectShowDialog.Duration           = Duration;
        EffectShowDialog.Color              = Color;
    }
    
    public override bool Apply(FContext context)
    {
        FUnit sourceUnit = null;
        // A named SourceUnit is looked up only while FApp.World exists. If the lookup finds
        // nothing, the context units are tried instead.
        if (!string.IsNullOrEmpty(this.SourceUnit) && FApp.World != null)
        {
            sourceUnit = FApp.World.GetUnitByUniqueName(this.SourceUnit);
        }

        if (sourceUnit == null && context != null)
        {
            // Source wins over Target when both are set.
            if (context.Source != null) { sourceUnit = context.Source; }
            else if (context.Target != null) { sourceUnit = context.Target; }
        }

        #region Sanity
        if (sourceUnit == null) { return false; }
        #endregion

        FApp.PageWorld.ShowDialog(sourceUnit, this.DialogStyle, this.ConversationName, this.StringEntryID, this.TextBubbleDocking, this.Duration, this.Color);
        
        return true;
    }
}
