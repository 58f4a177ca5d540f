using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ixmebex.KnxPanel.Model.Vision_Object
{
    /// <summary>
    /// Provides extension methods on JToken for querying a tree of JSON objects.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// Recursively discovers all tokens with a particular name as the value
        /// </summary>
        /// <returns>A list of all of the discovered tokens; empty list if no tokens match the search criteria</returns>
        public static List<JToken> FindTokens(this JToken containerToken, string name)
        {
            List<JToken> matches = new List<JToken>();
            FindTokens(containerToken, name, matches);
            return matches;
        }

        /// <summary>
        /// Matches compare a property's value text with name, so it finds properties whose value
        /// equals name, and records the path of that property.
        /// </summary>
        private static void FindTokens(JToken containerToken, string name, List<JToken> matches)
        {
            if (containerToken.Type == JTokenType.Object)
            {
                foreach (JProperty child in containerToken.Children<JProperty>())
                {
                    if (child.Value.ToString() == name)
                    {
                        // Adds the path string as a token, so the list holds path values, not the
                        // matched tokens themselves.
                        matches.Add(child.Path);
                    }

                    // Recurses into every property value, so matches nested below a match are
                    // found too.
                    FindTokens(child.Value, name, matches);
                }
            }
            else if (containerToken.Type == JTokenType.Array)
            {
                foreach (JToken child in containerToken.Children())
                {
                    FindTokens(child, name, matches);
                }
            }
        }
    }
}
