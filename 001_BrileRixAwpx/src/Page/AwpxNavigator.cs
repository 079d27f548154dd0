using System;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Utils;

namespace BrileRix.Awpx.Page
{
    /// <summary>
    /// The navigation state of a page: string attributes that travel in the URLs the page writes
    /// (links, form actions, forwards) as parameters named "~n~" + state name, and are read back
    /// from the next request. An attribute keeps its own name, so the frames of a page share it,
    /// unless a parent gave the child a name prefix (prefix.name, or the plain name for an empty
    /// prefix) or mapped that attribute to a name of its own; this repeats up to the root.
    /// </summary>
    public class AwpxNavigator
    {
        public const String STATE_PARAM_PREFIX = "~n~";

        private AwpxPageHandler Root;
        private IJMap State = new JHashMap();
        private IJMap NamePrefixes = new JHashMap();
        private IJMap NameMappings = new JHashMap();

        public AwpxNavigator(AwpxPageHandler root)
        {
            Root = root;
        }

        /// <summary>
        /// Reads the state from the parameters of the root's request.
        /// </summary>
        public virtual void Restore()
        {
            AwpxRequestContext context = Root.GetRequestContext();
            for (IJIterator it = context.GetParameterNames(); it.HasNext();)
            {
                String name = (String) it.Next();
                if (IsEncodedParamName(name))
                {
                    String value = context.GetRawParameter(name);
                    if (value != null && value.Length > 0)
                    {
                        State.Put(DecodeParamName(name), value);
                    }
                }
            }
        }

        public virtual AwpxNavigator GetClone()
        {
            AwpxNavigator clone = new AwpxNavigator(Root);
            clone.State.PutAll(State);
            clone.NamePrefixes.PutAll(NamePrefixes);
            clone.NameMappings.PutAll(NameMappings);
            return clone;
        }

        public virtual void AddNamePrefix(String parentPath, String childPath, String prefix)
        {
            NamePrefixes.Put(childPath, prefix);
        }

        public virtual void AddNameMapping(String parentPath, String childPath, String childStateName, String newName)
        {
            NameMappings.Put(childPath + "\n" + childStateName, newName);
        }

        /// <summary>
        /// Returns the name under which the handler's state attribute is kept at the root.
        /// </summary>
        public virtual String ApplyNameMapping(AwpxPageHandler handler, String name)
        {
            String path = handler.GetHandlerPath();
            int dot = path.LastIndexOf('.');
            while (dot >= 0)
            {
                String mapped = (String) NameMappings.Get(path + "\n" + name);
                if (mapped == null)
                {
                    String prefix = (String) NamePrefixes.Get(path);
                    mapped = (prefix == null || prefix.Length == 0) ? name : prefix + "." + name;
                }
                name = mapped;
                path = path.Substring(0, dot);
                dot = path.LastIndexOf('.');
            }
            return name;
        }

        public virtual void SetStateAttribute(AwpxPageHandler handler, String name, String value)
        {
            SetStateAttribute(ApplyNameMapping(handler, name), value);
        }

        public virtual void SetStateAttribute(String name, String value)
        {
            if (value == null)
            {
                State.Remove(name);
            }
            else
            {
                State.Put(name, value);
            }
        }

        public virtual String GetStateAttribute(AwpxPageHandler handler, String name)
        {
            return (String) State.Get(ApplyNameMapping(handler, name));
        }

        public virtual void RemoveStateAttribute(AwpxPageHandler handler, String name)
        {
            State.Remove(ApplyNameMapping(handler, name));
        }

        /// <summary>
        /// The state as URL parameters: encoded name to value.
        /// </summary>
        public virtual IJMap GetStateAsParameters()
        {
            IJMap parameters = new JHashMap();
            for (IJIterator it = State.EntrySet().Iterator(); it.HasNext();)
            {
                IJMap_Entry entry = (IJMap_Entry) it.Next();
                parameters.Put(EncodeParamName((String) entry.GetKey()), entry.GetValue());
            }
            return parameters;
        }

        public virtual AwpxForward EncodeForward(AwpxForward forward)
        {
            for (IJIterator it = State.EntrySet().Iterator(); it.HasNext();)
            {
                IJMap_Entry entry = (IJMap_Entry) it.Next();
                forward.AddParameter(EncodeParamName((String) entry.GetKey()), (String) entry.GetValue());
            }
            return forward;
        }

        /// <summary>
        /// Adds the state to the URL; a state parameter already in the URL keeps its value.
        /// </summary>
        public virtual String EncodeNavigation(String url)
        {
            for (IJIterator it = State.EntrySet().Iterator(); it.HasNext();)
            {
                IJMap_Entry entry = (IJMap_Entry) it.Next();
                String encoded = EncodeParamName((String) entry.GetKey());
                if (!AwpxHtmlUtils.ParseQueryString(GetQueryString(url)).ContainsKey(encoded))
                {
                    url = AwpxHtmlUtils.AddUrlParameter(url, encoded, (String) entry.GetValue());
                }
            }
            return url;
        }

        private static String GetQueryString(String url)
        {
            int index = url.IndexOf('?');
            return (index < 0) ? "" : url.Substring(index + 1);
        }

        public static bool IsEncodedParamName(String name)
        {
            return name != null && name.StartsWith(STATE_PARAM_PREFIX);
        }

        public static String EncodeParamName(String name)
        {
            return STATE_PARAM_PREFIX + name;
        }

        public static String DecodeParamName(String name)
        {
            return IsEncodedParamName(name) ? name.Substring(STATE_PARAM_PREFIX.Length) : name;
        }

        /// <summary>
        /// Sets a navigation state attribute of the page the URL leads to.
        /// </summary>
        public static String AddUrlParameter(String url, String name, String value)
        {
            return AwpxHtmlUtils.AddUrlParameter(url, EncodeParamName(name), value);
        }

        public static String RemoveUrlParameter(String url, String name)
        {
            return AwpxHtmlUtils.RemoveUrlParameter(url, EncodeParamName(name));
        }
    }
}
