/*
 * Holds one prompt definition read from XML attributes: display text, timing, fail damage, and
 * counts for several minigame styles (length, blanks and guesses; phases and windows; segments and
 * symbols per segment). LoadXml reads each attribute and passes the property's current value as
 * the second argument, so a missing attribute keeps either its initializer default or whatever an
 * earlier load set. DeepCopy builds a new instance of the runtime type and copies every property
 * listed here. The setters are protected, so outside code can change values only by loading or
 * copying.
 */
using System;
using System.Xml;

public class FProtoPrompt
{
    #region Public Properties...

    public string PromptType
    {
        get;
        protected set;
    }

    public string Title
    {
        get;
        protected set;
    }

    public string Body
    {
        get;
        protected set;
    }

    public string Yes
    {
        get;
        protected set;
    }

    public string No
    {
        get;
        protected set;
    }


    /// <summary>
    /// Defaults to 1 when the XML gives no TimeLimit; the hacking prompt passes it to the hack
    /// panel as its time limit.
    /// </summary>
    public float TimeLimit
    {
        get;
        protected set;
    } = 1;

    public float TimeLimitDecay
    {
        get;
        protected set;
    } = 1;

    /// <summary>
    /// Left at 0 unless the XML sets it, and a value of 0 makes the hacking prompt skip the damage
    /// step on failure.
    /// </summary>
    public float FailDamage
    {
        get;
        protected set;
    }

    /// <summary>
    /// NumberPhases, WindowSize and WindowDecay start at 3, 0.5 and 0.7 when the XML does not set
    /// them.
    /// </summary>
    public int NumberPhases
    {
        get;
        protected set;
    } = 3;

    public float WindowSize
    {
        get;
        protected set;
    } = 0.5f;

    public float WindowDecay
    {
        get;
        protected set;
    } = 0.7f;

    /// <summary>
    /// Length, Blanks and Guesses default to 0 when the XML leaves them out.
    /// </summary>
    public int Length
    {
        get;
        protected set;
    }

    public int Blanks
    {
        get;
        protected set;
    }

    public int Guesses
    {
        get;
        protected set;
    }

    /// <summary>
    /// Segments and SymbolsPerSegment are passed to the hack panel as they are, so they stay 0
    /// unless the XML sets them.
    /// </summary>
    public int Segments
    {
        get;
        protected set;
    }

    public int SymbolsPerSegment
    {
        get;
        protected set;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// For example, XML that has only Title="X" changes Title and leaves TimeLimit at 1; calling
    /// this again on a second element overlays only the attributes that element contains.
    /// </summary>
    public virtual bool LoadXml(XmlElement root)
    {
        PromptType = root.GetAttrib("Type", PromptType);
        Title = root.GetAttrib("Title", Title);
        Body = root.GetAttrib("Body", Body);
        Yes = root.GetAttrib("Yes", Yes);
        No = root.GetAttrib("No", No);

        TimeLimit = root.GetAttrib("TimeLimit", TimeLimit);
        TimeLimitDecay = root.GetAttrib("TimeLimitDecay", TimeLimitDecay);
        FailDamage = root.GetAttrib("FailDamage", FailDamage);

        Length = root.GetAttrib("Length", Length);
        Blanks = root.GetAttrib("Blanks", Blanks);
        Guesses = root.GetAttrib("Guesses", Guesses);

        NumberPhases = root.GetAttrib("NumberPhases", NumberPhases);
        WindowSize = root.GetAttrib("WindowSize", WindowSize);
        WindowDecay = root.GetAttrib("WindowDecay", WindowDecay);

        Segments = root.GetAttrib("Segments", Segments);
        SymbolsPerSegment = root.GetAttrib("SymbolsPerSegment", SymbolsPerSegment);

        // Always reports success; nothing in this method checks the values.
        return true;
    }

    public virtual FProtoPrompt DeepCopy()
    {
        // Activator.CreateInstance needs a public parameterless constructor on the runtime type,
        // and properties a subclass adds are not copied here unless it overrides this method.
        FProtoPrompt deepCopy = (FProtoPrompt)Activator.CreateInstance(GetType());
        deepCopy.PromptType = PromptType;
        deepCopy.Title = Title;
        deepCopy.Body = Body;
        deepCopy.Yes = Yes;
        deepCopy.No = No;

        deepCopy.TimeLimit = TimeLimit;
        deepCopy.TimeLimitDecay = TimeLimitDecay;
        deepCopy.FailDamage = FailDamage;

        deepCopy.Length = Length;
        deepCopy.Blanks = Blanks;
        deepCopy.Guesses = Guesses;

        deepCopy.NumberPhases = NumberPhases;
        deepCopy.WindowSize = WindowSize;
        deepCopy.WindowDecay = WindowDecay;

        deepCopy.Segments = Segments;
        deepCopy.SymbolsPerSegment = SymbolsPerSegment;

        return deepCopy;
    }


    #endregion
}
