/*
 * Checks a provider's parameter dictionary against a list of supported names and reads typed
 * values, falling back to a default when a value is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace acquisition_commons
{
    public class ParametersHelper
    {
        public static T GetValue<T>(Dictionary<String, object> providerParams, List<String> availableParams, String paramName, T defaultValue)
        {
            // An unsupported name throws even when the dictionary lacks that key, so a misspelled
            // name fails loudly rather than quietly returning the default.
            if (!availableParams.Contains(paramName))
            {
                throw new Exception("Unssuported parameter " + paramName);
            }

            // The runtime type must equal T exactly: a null value, a boxed int read as long, or a
            // subclass of T yields the default.
            if (providerParams != null && providerParams.ContainsKey(paramName) && providerParams[paramName]?.GetType() == typeof(T))
            {
                return (T)providerParams[paramName];
            }
            return defaultValue;
        }

        public static void CheckParams(Dictionary<String, object> providerParams, List<String> availableParameters)
        {
            // A null dictionary passes, matching GetValue, which returns the default when the
            // dictionary is null.
            if (providerParams == null)
            {
                return;
            }
            foreach (KeyValuePair<String, object> entry in providerParams)
            {
                // The first unsupported key throws. List.Contains compares strings ordinally, so
                // the case must match exactly.
                if (!availableParameters.Contains(entry.Key))
                {
                    throw new Exception("Unssupported parameter " + entry.Key);
                }
            }
        }
    }
}
