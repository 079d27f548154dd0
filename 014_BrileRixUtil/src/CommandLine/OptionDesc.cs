namespace BrileRix.Util.CommandLine
{
    // command line option

    public class OptionDesc
    {
      
        // short name, or 0 if long name only []
        internal char ShortName;

        // long name, or "" if short name only []
        internal string LongName;

        // whether this option takes an argument
        internal bool HasValue;

        /// <summary>
        /// Use 0 as sn for an option with only a long name.
        /// </summary>
        public OptionDesc(char sn, string ln, bool hv)
        {
            ShortName = sn;
            LongName = ln;
            HasValue = hv;
        }

    }

}
