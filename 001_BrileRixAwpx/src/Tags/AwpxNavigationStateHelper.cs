/*
 * Builds navigation parameters by starting from a new map made from the current navigation state
 * and then applying overrides. Each override name is decoded if it is already encoded, passed
 * through the handler's navigator name mapping, and re-encoded. A name given in either form
 * therefore lands on the same key.
 */
namespace BrileRix.Awpx.Tags {
    using System;

    using BrileRix.Awpx.Page;
    using BrileRix.Framework.Util;

    public class AwpxNavigationStateHelper {
        public static IJMap GetNavigationStateWithOverrides(
            AwpxPageHandler handler,
            IJMap navState,
            IJMap overrides) {

            IJMap parameters = (navState == null) ? new JHashMap() : new JHashMap(navState);
            // Override keys and values must be strings. A null or empty value removes the
            // parameter instead of storing it.
            if (overrides != null && overrides.Size() > 0) {
                IJIterator it = overrides.EntrySet().Iterator();
                while (it.HasNext()) {
                    IJMap_Entry en =
                        (IJMap_Entry) it.Next();
                    String name = (String) en.GetKey();
                    String value = (String) en.GetValue();

                    if (AwpxNavigator.IsEncodedParamName(name)) {
                        name = AwpxNavigator.DecodeParamName(name);
                    }
                    name =
                        handler.GetNavigator().ApplyNameMapping(
                            handler,
                            name);

                    String encParamName =
                        AwpxNavigator.EncodeParamName(name);
                    if (value == null || value.Length == 0) {
                        parameters.Remove(encParamName);
                    } else {
                        parameters.Put(encParamName, value);
                    }
                }
            }

            return parameters;
        }
    }
}
