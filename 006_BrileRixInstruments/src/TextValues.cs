/*
 * Holds one string together with a flag that marks the value as reset. The flag is set at
 * construction and by Reset, and cleared by SetText. SetText also reports whether the text
 * changed: null to null gives false, null to "a" gives true, and "a" to "a" gives false.
 */
namespace BrileRix.Instruments
{
using System;

internal class TextValues : InstrumentValues
{
    /// <summary>
    /// Marked volatile so that readers not holding TextInstrument's lock still see the latest text.
    /// </summary>
    private volatile String Text = null;
    private bool M_reset;
    public TextValues()
    {
        M_reset = true;
    }
    public virtual void Reset()
    {
        M_reset = true;
    }
    public virtual bool SetText(String newText)
    {
        String oldText = this.Text;
        this.Text = newText;
        M_reset = false;
        if (oldText == null)
        return (newText != null);
        return (!oldText.Equals(newText));
    }

    public virtual String GetText()
    {
        return Text;
    }
    
    public virtual bool IsReset()
    {
        return M_reset;
    }
    
}
}
