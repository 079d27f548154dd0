/*
 * Holds one option that OptionParser.Parse found: short name, long name and value, set once by the
 * internal constructor. Parse uses short name '?' for unknown or misused options and ':' for a
 * missing value.
 */
namespace BrileRix.Util.CommandLine
{
    // represents a command line option that has been encountered

    public class Option
    {

        private char ShortName;
        private string LongName;
        private string Value;

        internal Option(char sn, string ln, string v)
        {
            ShortName = sn;
            LongName = ln;
            Value = v;
        }
      
        public virtual char GetShortName()
        {
            return ShortName;
        }
      
        public virtual string GetLongName()
        {
            return LongName;
        }
      
        public virtual string GetValue()
        {
            return Value;
        }

    }

}
