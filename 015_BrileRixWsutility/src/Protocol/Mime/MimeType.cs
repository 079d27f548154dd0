/*
 * Parses, holds, compares and writes out media types. SetFromSpec is the one parser, used by the
 * string constructor and by ReuseOrDefault, and ToString writes a type back, quoting values that
 * are not tokens. Parameters live in a case-insensitive table for lookup and in a list that keeps
 * the order names were first set, which SetParam and RemoveParam keep in step. Equality ignores
 * case of names and order of parameters, and the hash uses only type and subtype.
 */
using System;
using System.Collections;
using System.Text;

namespace BrileRix.Protocol.Mime
{
    /// <summary>
    /// A MIME media type such as "text/xml; charset=UTF-8": a primary type, a subtype
    /// and parameters. Type and parameter names compare without regard to case.
    /// </summary>
    public class MimeType
    {
        /// <summary>
        /// Characters that may not appear in a token; IsToken also rejects spaces, control
        /// characters and anything from 127 up.
        /// </summary>
        private const string TSPECIALS = "()<>@,;:\\\"/[]?=";

        private string M_primaryType;
        private string M_subType;
        /// <summary>
        /// Parameter names (as given) in the order they were set.
        /// </summary>
        private ArrayList M_paramNames = new ArrayList();
        /// <summary>
        /// Looked up without regard to case, so GetParam("CHARSET") finds a value set as "charset".
        /// </summary>
        private Hashtable M_params = new Hashtable(StringComparer.OrdinalIgnoreCase);

        public MimeType()
        {
        }

        public MimeType(string spec)
        {
            SetFromSpec(spec);
        }

        /// <summary>
        /// Nothing is checked here, unlike the string constructor, which parses and validates.
        /// </summary>
        public MimeType(string primaryType, string subType)
        {
            M_primaryType = primaryType;
            M_subType = subType;
        }

        /// <summary>
        /// True when the type is not null and has the given primary type and subtype.
        /// </summary>
        public static bool IsType(MimeType type, string primaryType, string subType)
        {
            return type != null && type.IsType(primaryType, subType);
        }

        /// <summary>
        /// Returns the given type when it already has the base type of spec, otherwise a
        /// new type parsed from spec.
        /// </summary>
        public static MimeType ReuseOrDefault(MimeType type, string spec)
        {
            // spec is parsed even when type is returned, so a bad spec always throws. Type
            // "text/xml; charset=UTF-8" with spec "text/xml" comes back with its charset; type
            // "application/xml" gives a new text/xml without parameters.
            MimeType dflt = new MimeType(spec);
            if (IsType(type, dflt.M_primaryType, dflt.M_subType))
                return type;
            return dflt;
        }

        public static MimeType Copy(MimeType type)
        {
            if (type == null)
                return null;
            // Parameters go in their recorded order, so the copy's ToString matches the
            // original's.
            MimeType copy = new MimeType(type.M_primaryType, type.M_subType);
            foreach (string name in type.M_paramNames)
                copy.SetParam(name, type.GetParam(name));
            return copy;
        }

        public virtual bool IsType(string primaryType)
        {
            return M_primaryType != null && string.Equals(M_primaryType, primaryType, StringComparison.OrdinalIgnoreCase);
        }

        public virtual bool IsType(string primaryType, string subType)
        {
            return IsType(primaryType) && M_subType != null
                && string.Equals(M_subType, subType, StringComparison.OrdinalIgnoreCase);
        }

        public virtual bool IsSubType(string subType)
        {
            return M_subType != null && string.Equals(M_subType, subType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the primary type: "text" for "text/xml".
        /// </summary>
        public virtual string GetMimeType()
        {
            return M_primaryType;
        }

        public virtual void SetType(string primaryType)
        {
            M_primaryType = primaryType;
        }

        public virtual string GetSubType()
        {
            return M_subType;
        }

        public virtual void SetSubType(string subType)
        {
            M_subType = subType;
        }

        public virtual string GetParam(string name)
        {
            return (string) M_params[name];
        }

        public virtual void SetParam(string name, string value)
        {
            // Only a name new to the table joins the order list, so setting "Charset" after
            // "charset" changes the value but keeps the first spelling and position.
            if (!M_params.ContainsKey(name))
                M_paramNames.Add(name);
            M_params[name] = value;
        }

        public virtual void RemoveParam(string name)
        {
            if (!M_params.ContainsKey(name))
                return;
            M_params.Remove(name);
            for (int i = 0; i < M_paramNames.Count; i++)
            {
                if (string.Equals((string) M_paramNames[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    M_paramNames.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Empties the type, subtype and parameters.
        /// </summary>
        public virtual void Clear()
        {
            M_primaryType = null;
            M_subType = null;
            M_paramNames.Clear();
            M_params.Clear();
        }

        /// <summary>
        /// Replaces this type by the one parsed from spec: "type/subtype" followed by
        /// ";name=value" parameters, values plain or quoted.
        /// </summary>
        public virtual void SetFromSpec(string spec)
        {
            // Cleared first, so old values are gone even when parsing fails; a failure after the
            // base type leaves that type and any parameters read before it.
            Clear();
            if (spec == null)
                throw new MimeTypeFormatException("Missing media type");
            int semi = spec.IndexOf(';');
            // The base type is what precedes the first ';', trimmed, and its first '/' needs a
            // token on each side: "text/" and "/xml" fail, and "a/b/c" fails because the subtype
            // "b/c" contains '/'.
            string baseType = (semi < 0 ? spec : spec.Substring(0, semi)).Trim();
            int slash = baseType.IndexOf('/');
            if (slash <= 0 || slash == baseType.Length - 1 || !IsToken(baseType.Substring(0, slash))
                || !IsToken(baseType.Substring(slash + 1)))
                throw new MimeTypeFormatException("Invalid media type '" + spec + "'");
            M_primaryType = baseType.Substring(0, slash);
            M_subType = baseType.Substring(slash + 1);
            // pos sits on the ';' before each parameter, or is -1 when there are none, which skips
            // the loop.
            int pos = semi;
            while (pos >= 0 && pos < spec.Length)
            {
                pos++;
                int eq = spec.IndexOf('=', pos);
                if (eq < 0)
                {
                    // A part with no '=' after it is allowed only when blank, so "text/xml;" and
                    // "text/xml; " both parse.
                    if (spec.Substring(pos).Trim().Length == 0)
                        break;
                    throw new MimeTypeFormatException("Invalid parameter in media type '" + spec + "'");
                }
                // The name runs up to the next '=' anywhere later, so "a/b; x; y=1" gives the name
                // "x; y", which fails the token test.
                string name = spec.Substring(pos, eq - pos).Trim();
                if (!IsToken(name))
                    throw new MimeTypeFormatException("Invalid parameter name in media type '" + spec + "'");
                pos = eq + 1;
                while (pos < spec.Length && spec[pos] == ' ')
                    pos++;
                string value;
                if (pos < spec.Length && spec[pos] == '"')
                {
                    StringBuilder sb = new StringBuilder();
                    pos++;
                    // A backslash takes the next character literally, so charset="a\"b" yields
                    // a"b; reaching the end without a closing quote throws.
                    while (pos < spec.Length && spec[pos] != '"')
                    {
                        if (spec[pos] == '\\' && pos + 1 < spec.Length)
                            pos++;
                        sb.Append(spec[pos++]);
                    }
                    if (pos >= spec.Length)
                        throw new MimeTypeFormatException("Unterminated quoted parameter in media type '" + spec + "'");
                    value = sb.ToString();
                    // Anything between the closing quote and the next ';' is dropped; with no ';'
                    // pos becomes -1 and the loop ends.
                    pos = spec.IndexOf(';', pos);
                }
                else
                {
                    int end = spec.IndexOf(';', pos);
                    // Plain values are trimmed and not checked as tokens; "a/b; x=" gives x an
                    // empty value.
                    value = (end < 0 ? spec.Substring(pos) : spec.Substring(pos, end - pos)).Trim();
                    pos = end;
                }
                SetParam(name, value);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(M_primaryType).Append('/').Append(M_subType);
            foreach (string name in M_paramNames)
            {
                string value = GetParam(name);
                sb.Append("; ").Append(name).Append('=');
                // Empty values and values that are not tokens are quoted with backslashes and
                // quotes escaped, so the output parses back to the same values; the value a b is
                // written as "a b".
                if (value.Length > 0 && IsToken(value))
                    sb.Append(value);
                else
                    sb.Append('"').Append(value.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
            }
            return sb.ToString();
        }

        /// <summary>
        /// True when the other type has the same type, subtype and parameters; names compare
        /// without regard to case, parameter values exactly and in any order.
        /// </summary>
        public override bool Equals(object obj)
        {
            MimeType other = obj as MimeType;
            // Parameter values compare exactly: "text/xml; charset=utf-8" equals "TEXT/XML;
            // CHARSET=utf-8" but not "text/xml; charset=UTF-8".
            if (other == null || !IsType(other.M_primaryType, other.M_subType) || other.M_params.Count != M_params.Count)
                return false;
            foreach (DictionaryEntry e in M_params)
            {
                if (!Equals(e.Value, other.M_params[e.Key]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Built from type and subtype only, without regard to case, so types that Equals
            // matches hash alike; a null part counts as "".
            return StringComparer.OrdinalIgnoreCase.GetHashCode(M_primaryType ?? "") ^ StringComparer.OrdinalIgnoreCase.GetHashCode(M_subType ?? "");
        }

        private static bool IsToken(string s)
        {
            if (s.Length == 0)
                return false;
            foreach (char c in s)
            {
                if (c <= ' ' || c >= 127 || TSPECIALS.IndexOf(c) >= 0)
                    return false;
            }
            return true;
        }
    }
}
