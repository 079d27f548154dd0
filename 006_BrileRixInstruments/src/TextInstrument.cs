/*
 * Implements an instrument whose value is a single string, held in a TextValues object that can be
 * shared with an existing instrument. Its type, "text", declares one live value and a "set" method
 * that takes one string. SetText updates the text under a lock, records whether the text changed
 * and then notifies listeners outside the lock. While frozen, GetText returns a separately stored
 * frozen text. Reset restores the initial value, which is empty unless it was set.
 */
namespace BrileRix.Instruments
{
using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Util.Text;
using BrileRix.Util;

public class TextInstrument : Instrument, TextCallback
{
    private const String CLASS_LOCAL = "TextInstrument";
    private static readonly String CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;
    private static TextManager Errors = Package.Errors;

    /// <summary>
    /// Starts as "" because every base constructor calls _AP_Init. Only DoSetInitialValue changes
    /// it.
    /// </summary>
    private String M_initialValue;

    // -- Value/method definitions
    //
    private static readonly InstrumentValue[] ValueDefs = 
    {
      new InstrumentValue("text",  XPathObject.STRING,  true, typeof(TextInstrument))
    };

    private static readonly int[] SetArgs =
    {
        XPathObject.STRING
    };

    private static readonly InstrumentMethod[] MethodDefs =
    {
      new InstrumentMethod("set", 1,  SetArgs, typeof(TextInstrument))
    };

    /// <summary>
    /// May be the same object as an existing instrument's values, so changes made through one
    /// instrument show in the other.
    /// </summary>
    private TextValues M_values;
    /// <summary>
    /// Set through SetFrozenValue and returned by GetText only while the state is frozen.
    /// </summary>
    private String M_frozenText;

    public 
    TextInstrument(String name, String description) : this(name, description, STATE_NORMAL)
    {
    }
    public
    TextInstrument(String name, String description, String []indexNames) : 
        this(name, description, new InstrumentIndices(indexNames))
    {
    }
    public
    TextInstrument(String name, String description, InstrumentIndices indices) : 
        this(name, description, new InstrumentIndices[]{indices})
    {
    }
    public
    TextInstrument(String name, String description, 
        InstrumentIndices []indexValueSet) : 
        this(name, description, STATE_NORMAL, indexValueSet)
    {
    }
    /// <summary>
    /// Passes null as the existing instrument to the base constructor, so this instance gets its
    /// own values.
    /// </summary>
    public
    TextInstrument(String name, String description, int state)
        : base(name, description, null)
    {_AP_Init();
        M_values = new TextValues();
        SetInitialState(state);
    }
    public
    TextInstrument(String name, String description, int state, String []indexNames) : 
        this(name, description, state, new InstrumentIndices(indexNames))
    {
    }
    public
    TextInstrument(String name, String description, int state, InstrumentIndices indices) : 
        this(name, description, state, new InstrumentIndices[]{indices})
    {
    }
    public
    TextInstrument(String name, String description, int state, 
        InstrumentIndices []indexValueSet) : 
        this(name, description, state, null, indexValueSet)
    {
    }

    public
    TextInstrument(String name, String description, int state, TextInstrument existing)
        : base(name, description, existing)
    {_AP_Init();
        // Shares the existing instrument's values instead of copying them.
        M_values = existing == null ? new TextValues() : existing.M_values;
        SetInitialState(state);
    }

    public
    TextInstrument(String name, String description, int state, 
        TextInstrument existing, String []indexNames) : 
            this(name, description, state, existing,
                 new InstrumentIndices(indexNames))
    {
    }
    public
    TextInstrument(String name, String description, int state, 
        TextInstrument existing, InstrumentIndices indices) : 
            base(name, description, existing, indices)
    {_AP_Init();
        M_values = existing == null ? new TextValues() : existing.M_values;
        SetInitialState(state);
    }

    public 
    TextInstrument(String name, String description, int state, 
        TextInstrument existing, InstrumentIndices []indexValueSet) : 
        base(name, description, existing, indexValueSet)
    {_AP_Init();  
        M_values = (existing == null) ? new TextValues() : existing.M_values;
        // Uses SetAllInitialState because this constructor can carry several index sets.
        SetAllInitialState(state);
    }

    private void _AP_Init()
    {
        M_initialValue = "";
    }

    protected internal 
    override InstrumentType
    CreateInstrumentType()
    {
        // Reuses the type if one is already registered for this class. Otherwise it builds a
        // concrete "text" type whose primary value is "text", with the base class's type as
        // parent.
        InstrumentType type = GetInstrumentType(typeof(TextInstrument));
        if (type == null)
        {
            InstrumentType super = base.CreateInstrumentType();
            type = new InstrumentType(
                typeof(TextInstrument), "text",
                ValueDefs, "text", MethodDefs,
                null, null, super, false);
        }
        return (type);
    }

    public override InstrumentValues
    GetValues()
    {
        return M_values;
    }

    protected internal override void SetValues(InstrumentValues values)
    {
        // Only TextValues can back this instrument. Any other kind throws with the package's error
        // text.
        if (!(values is TextValues))
            throw new SystemException(
            Errors.GetText("not-text-value"));
        M_values = (TextValues) values;
    }
        
    /// <summary>
    /// Example: with initial "idle", old text "busy" and old state normal, a value-change record is
    /// fired. With an empty initial value, the text becomes "", no record is fired, the values are
    /// marked reset and false is returned.
    /// </summary>
    protected internal override bool DoReset(ChangeRecord ctx)
    {
        String oldText = M_values.GetText();
    	M_values.SetText(M_initialValue);
        bool hasInitial = M_initialValue.Length > 0;
        if (ctx != null && hasInitial && ctx.GetOldState() == STATE_NORMAL && !M_initialValue.Equals(oldText))
            (new ChangeRecord(this, ctx, CHANGE_VALUE)).InstrumentChanged();
                
        if (!hasInitial)
            M_values.Reset();
        return hasInitial;
    }

    protected internal override bool DoSetInitialValue(String value)
    {
        M_initialValue = value;
        return true;
    }

    public virtual void SetValuesInvalid()
    {
    }

    protected internal override String DoCheckAllAlarms()
    {
        return "";
    }

    /// <summary>
    /// M_values.SetText returns whether the text actually changed, and ValueWasSet uses that.
    /// Listeners are notified after the lock is released.
    /// </summary>
    public
    virtual void SetText(String newText)
    {
        ChangeRecord ctx = null;
        int stateCode;
        lock (this)
        { // Construct a record describing this change, and update the value.
            ctx = CreateChangeRecord(CHANGE_VALUE);
            stateCode = GetStateCode();
            ValueWasSet(M_values.SetText(newText), stateCode, ctx);
        } // Send this message to interested parties.
        if (ctx != null)
            ctx.NotifyListeners();
    }

    /// <summary>
    /// Changes the text without a lock, a change record or any listener notification.
    /// </summary>
    public virtual void 
    ForceSetText(String newText)
    {
        M_values.SetText(newText);
    }

    public
    virtual void SetText(InstrumentIndices indexValues, String newText)
    {
        // Finds the indexed sub-instrument and casts it, so it must be a TextInstrument.
        TextInstrument decInst =
            (TextInstrument) FindInstrument(indexValues);
        decInst.SetText(newText);
    }

    public virtual String GetText()
    {
        // A frozen instrument reports the text captured at freeze time, not the live value.
        if (GetStateCode() == STATE_FROZEN)
            return M_frozenText;
        return M_values.GetText();
    }

    public virtual String GetText(InstrumentIndices indexValues)
    {
        TextInstrument decInst =
            (TextInstrument) FindInstrument(indexValues);
        return decInst.GetText();
    }
    public virtual void Set(XPathObject value)
    {
        SetText(value.AsString());
    }
    public virtual void Set(InstrumentIndices indices, XPathObject value)
    {
        SetText(indices, value.AsString());
    }
    /// <summary>
    /// Serves the live "text" value as this object's ReturnText. Other names go to the base class.
    /// </summary>
    public override TextCallback GetCallback(String name)
    {
        if (name.Equals("text"))
        return this;
        return base.GetCallback(name);
    }
    public virtual String ReturnText()
    {
        // Only the frozen and normal states expose the text; every other state yields "".
        int stateCode = GetStateCode();
        if (stateCode == STATE_FROZEN || stateCode == STATE_NORMAL)
        return GetText();
        return "";
    }           
    protected internal override bool SetFrozenValue(String value)
    {
    	M_frozenText = value;
            return true;        
    }
    protected internal override bool SetFrozenValue(InstrumentIndices indexValues, String value)
    {
    	    // Sends the frozen value to the sub-instrument chosen by the index values.
    	    TextInstrument decInst = (TextInstrument) FindInstrument(indexValues);
        return decInst.SetFrozenValue(value);
    }
}
}
