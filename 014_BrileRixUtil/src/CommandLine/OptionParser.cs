/*
 * Turns an argument array into recognised options plus leftover positional arguments, looking up
 * OptionDesc entries by short and long name. Parse scans argv left to right and emits Option
 * objects until the first empty or non-dash argument. Errors are reported in-band, not thrown: '?'
 * marks an unknown or misused option, ':' a value-taking option left without a value.
 */
using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Util.CommandLine
{
    public class OptionParser
    {

        private OptionDesc[] Argdescs;
        /// <summary>
        /// Keyed by a JCharacter of ShortName; long-only descriptors (ShortName 0) are stored under
        /// the 0 key too.
        /// </summary>
        private IJMap Snames = new JHashMap();
        private IJMap Lnames = new JHashMap();

        public OptionParser(OptionDesc[] args)
        {
            Argdescs = args;
            for (int i = 0; i < args.Length; i++)
            {
                OptionDesc od = args[i];
                Snames.Put(new JCharacter(od.ShortName), od);
                // Null or empty long names are skipped, so a bare "--" never matches a descriptor
                // and comes out as '?'.
                if (od.LongName != null && od.LongName.Length > 0)
                {
                    Lnames.Put(od.LongName, od);
                }
            }
        }

        public virtual OptionIterator Parse(String[] argv)
        {
            IJList options = new JArrayList();
            OptionDesc curOption = null;
            // Index of the first positional argument; it stays argv.Length when every argument is
            // an option or a value, so unused is empty.
            int i = argv.Length;
            for (int j = 0; j < argv.Length; j++)
            {
                String curArg = argv[j];
                // An earlier option still awaits its value, so this argument is taken verbatim
                // even if it starts with '-'.
                if (curOption != null)
                {
                    options.Add(new Option(curOption.ShortName, curOption.LongName, curArg));
                    curOption = null;
                }
                else
                {
                    int len = curArg.Length;
                    // The first empty or non-dash argument ends option parsing; it and every
                    // argument after it become positional.
                    if (len == 0 || curArg[0] != '-')
                    {
                        i = j;
                        break;
                    }
                    else
                    {
                        if (len == 1)
                        {
                            options.Add(new Option('?', curArg, null));
                        }
                        else
                        {
                            char shortName = curArg[1];
                            String longName;
                            String val;
                            if (shortName != '-')
                            {
                                // short option
                                curOption = (OptionDesc) Snames.Get(new JCharacter(shortName));
                                if (curOption == null)
                                {
                                    options.Add(new Option('?', curArg, null));
                                    continue;
                                }
                                // Text after the letter is an attached value, e.g. "-ofile" gives
                                // "file"; grouped flags like "-ab" therefore read "b" as the value
                                // of -a.
                                val = len > 2 ? curArg.Substring(2) : null;
                            }
                            else
                            {
                                // long option
                                int loc = curArg.IndexOf('=');
                                if (loc < 0)
                                {
                                    longName = curArg.Substring(2);
                                    val = null;
                                }
                                else
                                {
                                    // For "--out=x.txt" the value is "x.txt"; "--out=" gives an
                                    // empty, non-null value.
                                    longName = StringSupport.Substring(curArg, 2, loc);
                                    val = curArg.Substring(loc + 1);
                                }
                                curOption = (OptionDesc) Lnames.Get(longName);
                                if (curOption == null)
                                {
                                    options.Add(new Option('?', curArg, null));
                                    continue;
                                }
                            }
                            // With no inline value, a flag is emitted at once, while a
                            // value-taking option stays in curOption so the next argument fills
                            // it.
                            if (val == null)
                            {
                                if (!curOption.HasValue)
                                {
                                    options.Add(new Option(curOption.ShortName, curOption.LongName, null));
                                    curOption = null;
                                }
                                // else the value is the next argument
                            }
                            else
                            {
                                // An inline value given to an option that takes none is rejected
                                // with '?'.
                                if (curOption.HasValue)
                                {
                                    options.Add(new Option(curOption.ShortName, curOption.LongName, val));
                                }
                                else
                                {
                                    options.Add(new Option('?', curArg, null));
                                }
                                curOption = null;
                            }
                        }
                    }
                }
            }
            // The loop ended with an option still awaiting its value, which happens only when it
            // was the last argument.
            if (curOption != null)
            {
                options.Add(new Option(':', argv[argv.Length - 1], null));
            }
            // Example: with -v a flag and -o value-taking, {"-v","-o","out","a","b"} yields
            // v(null) and o("out"), i = 3, unused {"a","b"}.
            String[] unused = new String[argv.Length - i];
            JSystem.Arraycopy(argv, i, unused, 0, unused.Length);
            return new Iter(options, Arrays.AsList(unused));
        }

        /// <summary>
        /// Options and positional arguments use separate iterators, so callers may drain them in
        /// either order.
        /// </summary>
        internal class Iter : OptionIterator
        {
            private IJIterator OptIter;
            private IJIterator ArgIter;

            internal Iter(IJList opts, IJList args)
            {
                OptIter = opts.Iterator();
                ArgIter = args.Iterator();
            }

            public virtual bool HasNextArgument()
            {
                return ArgIter.HasNext();
            }

            public virtual String NextArgument()
            {
                return (String) ArgIter.Next();
            }

            public virtual bool HasNextOption()
            {
                return OptIter.HasNext();
            }

            public virtual Option NextOption()
            {
                return (Option) OptIter.Next();
            }
        }

    }

}
