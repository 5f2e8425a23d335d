using System.Xml;

/// <summary>
///  FEffect.  Works like a FActorComponent or whatever, but with a generic context type rather than the
///  Component class.
/// </summary>
public class FEffect<ContextType> : ISaveRef
{
    ////////////////////////////////
    // fields

    /// <summary>
    ///  Name of the effect.  May be null.  Might become substantive at some point, like
    ///  an ID system.  Works now for debugging / identification in log output.
    /// </summary>
    protected string EffectName { get; set; }

    ////////////////////////////////
    // Creation / initialization

    /// <summary>
    /// Construct a new Effect object with optional custom name.
    /// </summary>
    public FEffect()
    {
        EffectName = "";
    }

    /// <summary>
    /// For effects that are loaded from an XML node, read the 'Type' attribute out of the node
    /// to determine what subclass to ::new() to create a base.  Note that any members that get
    /// set (non-xml derivedtype factory members that is) won't get set here and won't be set in the
    /// Load() call afterwards.  For that, see CreateFromXmlNode
    /// </summary>
    /// <param name="root">The node element in question</param>
    /// <returns>The allocated effect but not fully initialized</returns>
    public static FEffect<ContextType> AllocateForXmlNode(XmlElement root) {
        // A missing Type attribute yields null rather than a failure, so nodes without a Type are
        // skipped quietly by callers.
        string effectType = root.GetAttrib("Type");

        // Skip nodes of type 'comment'
        if (effectType == null) {
            return null;
        }

        // Create the effect object using the derived type factory
        FEffect<ContextType> returnEffect = FDerivedTypeFactory<FEffect<ContextType> >.Create(effectType, false);
        if (returnEffect == null) {
            return null;
        }

        // return the result
        return returnEffect;
    }

    /// <summary>
    /// In addition to allocating the appropriate effect, this will also try to run the LoadXml function
    /// on the effect subclass with the node given.  If it fails at any step it will fail the
    /// cecil tests.
    /// </summary>
    /// <param name="root">The node element to interpret.</param>
    /// <returns></returns>
    public static FEffect<ContextType> CreateFromXmlNode(XmlElement root)
    {
        // Allocate the child class.
        FEffect<ContextType> returnEffect = FEffect<ContextType>.AllocateForXmlNode(root);
        // Allocation failure has already been handled as a skip, so it returns null here without
        // calling Fail.
        if (returnEffect == null) {
            return null;
        }

        // Ask the child class to read the XmlNode which by default will get error checking.
        if (!returnEffect.LoadXml(root)) {
            root.Fail("ERROR: Failed to loadXml for " + returnEffect.GetType());
            return null;
        }

        // return the result
        return returnEffect;
    }

    ////////////////////
    // General management

    /// <summary>
    ///  Makes an identical copy of the effect minus any defaults added by the constructor.  It is NOT the caller's
    ///  responsibility to call LoadXml or any of the normal initializers on the result.
    /// </summary>
    /// <returns></returns>
    public FEffect<ContextType> DeepCopy()
    {
        // This builds the runtime type of the receiver, so each subclass needs a public
        // parameterless constructor. Defaults set by that constructor are then overwritten by
        // DeepCopyData.
        FEffect<ContextType> returnEffect = (FEffect<ContextType>)System.Activator.CreateInstance(GetType());
        DeepCopyData(returnEffect);
        return returnEffect;
    }

    /// <summary>
    /// Makes an identical copy of the receiver minus any defaults added by the receiver constructor.  It is NOT the
    /// caller's responsibility to call LoadXml or any of the normal initializers on the result.  Copies data
    /// (but no the class with the DeepCopy call, note the static modifier)
    /// </summary>
    /// <param name="e">the object being cloned into</param>
    protected virtual void DeepCopyData(FEffect<ContextType> e)
    {
        // Overrides must call the base so that the name is copied along with the subclass fields.
        e.EffectName = EffectName;
    }

    /// <summary>
    ///  Apply the effect to the target.
    /// </summary>
    /// <param name="context">Runtime data that may influence the effect.  Also, ouput data that can be read back to analyze the result</param>
    /// <returns>true if the spell is to continue to process other parts of the spellbook.  Allows arbitrary completion of a spell (like buildings)</returns>
    public virtual bool Apply(ContextType context)
    {
        // The base effect does nothing and lets the spell continue.
        return true;
    }

    /// <summary>
    /// Undoes an effect applied to the target.  By default this just sets the flag appropriately.  Override for
    /// anything that needs to reverse an effect.
    /// </summary>
    /// <param name="context">Runtime data that may influence the effect.  Also, ouput data that can be read back to analyze the result</param>
    /// <returns>true if the effect was successfully unapplied (default)</returns>
    public virtual bool Unapply(ContextType context)
    {
        return true;
    }

    /// <summary>
    /// Reads the XML data for the effect from the spellbook.xml file.
    /// </summary>
    /// <param name="root">The node element to interpret</param>
    /// <returns>True if the effect was successfully created (default).</returns>
    public virtual bool LoadXml(XmlElement root)
    {
        return true;
    }

    ////////////////////
    // Factory functions

    /// <summary>
    /// This is an DerivedTypeFactory initializator to create an Effect of a given type of a given type with no context knowledge.
    /// </summary>
    /// <param name="typeName">The string of the 'type' name to add the 'FEffect' to the end</param>
    /// <returns>A new subclass of the 'type' requested</returns>
    public static T CreateInstance<T>(string typeName) where T : FEffect<ContextType>
    {
        // The type name here is the short form, without the FEffect suffix.
        return FDerivedTypeFactory<T>.Create(typeName, false);
    }

    ////////////////////
    // Savegame persistence

    /// <summary>
    ///  Serialize critical data
    /// </summary>
    /// <param name="writer"></param>
    public void SaveInternal(FSavegameWriter writer)
    {
        // Only the name is written. Subclasses that hold state must persist it themselves, and the
        // order must match LoadInternal.
        writer.Write(EffectName);
    }

    /// <summary>
    ///  Deserialize critical data
    /// </summary>
    /// <param name="reader"></param>
    public void LoadInternal(FSavegameReader reader)
    {
        EffectName = reader.ReadString();
    }

    ////////////////////////////////
    // Utility methods

    /// <summary>
    ///  Turns the effect into a string for logging.
    /// </summary>
    /// <returns>string representation of the effect</returns>
    public override string ToString()
    {
        // This logs the class name with the base type name stripped, not EffectName.
        return FTypeUtils.StripBaseTypeName(GetType().Name, typeof(FEffect<ContextType> ));
    }
}
