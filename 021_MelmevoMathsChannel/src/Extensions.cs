/*
 * Encodes channel and element names into identifiers that can sit inside a maths expression, and
 * decodes them back. Each operator text and a set of punctuation and whitespace characters is
 * replaced by an underscore-wrapped word, a space becoming _space_ for instance. Static
 * dictionaries cache both directions: the encoders record the original name under its encoded text
 * in ExpressionToElementCache, and FromMathematicalExpressionFriendlyString returns from there
 * before falling back to decoding by replacement. The caches are process-wide and are never
 * cleared.
 */
using System;
using System.Collections.Generic;

namespace Melmevo.MathsChannel
{
    public static class Extensions
    {
        /// <summary>
        /// Original name to encoded text, filled by the first encoder.
        /// </summary>
        public static Dictionary<string, string> ElementNameToExpressionCache = new Dictionary<string, string>();
        static Dictionary<string, string> elementNameToExpressionCache2 = new Dictionary<string, string>();
        /// <summary>
        /// Encoded text to original name, written by both encoders and by the decoder; a later
        /// write for the same encoded text replaces the earlier name.
        /// </summary>
        public static Dictionary<string, string> ExpressionToElementCache = new Dictionary<string, string>();

        /// <summary>
        /// this method would convert name of the channel to a string which could be used in mathematical expression
        /// and at the time of retriving channel values you would call "FromMathematicalExpressionFriendlyString" to get the 
        /// name of the channel.
        /// This would also mean that there would be entries of all the name in a cache for performance reasons.
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public static string ToMathematicalExpressionFriendlyString(this string elementName)
        {
            if (ElementNameToExpressionCache.ContainsKey(elementName))
            {
                return ElementNameToExpressionCache[elementName];
            }
            string analysisObjectString = elementName;
            // Operator texts are replaced first, in enum order, each by its member name wrapped in
            // underscores; the fixed characters below follow.
            foreach (Operators item in Enum.GetValues(typeof(Operators)))
            {
                OperatorDetailAttribute operatorDetail = typeof(Operators).GetMember(item.ToString())[0].GetCustomAttributes(typeof(OperatorDetailAttribute), false)[0] as OperatorDetailAttribute;
                analysisObjectString = analysisObjectString.Replace(operatorDetail.OperatorText, "_" + item.ToString() + "_");
            }
            analysisObjectString = analysisObjectString.Replace(" ", "_space_");
            analysisObjectString = analysisObjectString.Replace(".", "_dot_");
            analysisObjectString = analysisObjectString.Replace("\\", "_backslash_");
            analysisObjectString = analysisObjectString.Replace("(", "_openbracket_");
            analysisObjectString = analysisObjectString.Replace(")", "_closebracket_");
            analysisObjectString = analysisObjectString.Replace(",", "_comma_");
            analysisObjectString = analysisObjectString.Replace("#", "_hashsymbol_");
            analysisObjectString = analysisObjectString.Replace("@", "_atsymbol_");
            analysisObjectString = analysisObjectString.Replace(";", "_semicolonsymbol_");
            analysisObjectString = analysisObjectString.Replace("\r", "_carriagereturn_");
            analysisObjectString = analysisObjectString.Replace("\n", "_newline_");
            // Add cannot collide here because a cached name returned earlier.
            ElementNameToExpressionCache.Add(elementName, analysisObjectString);
            // If two names encode to the same text, the name encoded last wins in the reverse map.
            if (ExpressionToElementCache.ContainsKey(analysisObjectString))
            {
                ExpressionToElementCache[analysisObjectString] = elementName;
            }
            else
            {
                ExpressionToElementCache.Add(analysisObjectString, elementName);
            }
            return analysisObjectString;
        }


        /// <summary>
        /// this method would convert name of the channel to a string which could be used in mathematical expression for both
        /// expression's elements and with and without brackets
        /// and at the time of retriving channel values you would call "FromMathematicalExpressionFriendlyString" to get the 
        /// name of the channel.
        /// This would also mean that there would be entries of all the name in a cache for performance reasons.
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public static string ToMathematicalExpressionFriendlyString2(this string elementName)
        {
            // Same scheme with its own forward cache, but a space becomes a single underscore and
            // dot, hash, at and semicolon are left in place. The reverse entry still goes into the
            // shared ExpressionToElementCache, which is how the decoder returns such names
            // unchanged.
            if (elementNameToExpressionCache2.ContainsKey(elementName))
            {
                return elementNameToExpressionCache2[elementName];
            }
            string analysisObjectString = elementName;
            foreach (Operators item in Enum.GetValues(typeof(Operators)))
            {
                OperatorDetailAttribute operatorDetail = typeof(Operators).GetMember(item.ToString())[0].GetCustomAttributes(typeof(OperatorDetailAttribute), false)[0] as OperatorDetailAttribute;
                analysisObjectString = analysisObjectString.Replace(operatorDetail.OperatorText, "_" + item.ToString() + "_");
            }
            analysisObjectString = analysisObjectString.Replace(" ", "_");
            analysisObjectString = analysisObjectString.Replace("\\", "_backslash_");
            analysisObjectString = analysisObjectString.Replace("(", "_openbracket_");
            analysisObjectString = analysisObjectString.Replace(")", "_closebracket_");
            analysisObjectString = analysisObjectString.Replace(",", "_comma_");
            analysisObjectString = analysisObjectString.Replace("\r", "_carriagereturn_");
            analysisObjectString = analysisObjectString.Replace("\n", "_newline_");
            elementNameToExpressionCache2.Add(elementName, analysisObjectString);
            if (ExpressionToElementCache.ContainsKey(analysisObjectString))
            {
                ExpressionToElementCache[analysisObjectString] = elementName;
            }
            else
            {
                ExpressionToElementCache.Add(analysisObjectString, elementName);
            }
            return analysisObjectString;
        }

        /// <summary>
        /// Caches keyed by StandardChannel, by StandardChannel2 and by custom name, each checked
        /// before any encoding.
        /// </summary>
        static Dictionary<Melmevo.DataSource.VBoxChannel, string> expressionFriendlyNames1 = new Dictionary<DataSource.VBoxChannel, string>();
        static Dictionary<Melmevo.DataSource.VBoxChannel2, string> expressionFriendlyNames2 = new Dictionary<DataSource.VBoxChannel2, string>();
        static Dictionary<string, string> expressionFriendlyNames3 = new Dictionary<string, string>();
        /// <summary>
        /// Name of the channel would be converted to expression friendly name based on whether the channel got a standard name
        /// or a custom name
        /// </summary>
        public static string ToMathematicalExpressionFriendlyString(this Melmevo.DataSource.MelmevoChannel channel)
        {
            // StandardChannel takes priority over StandardChannel2, and the custom Name is used
            // only when both are None.
            if (channel.StandardChannel != Melmevo.DataSource.VBoxChannel.None)
            {
                if (expressionFriendlyNames1.ContainsKey(channel.StandardChannel))
                {
                    return expressionFriendlyNames1[channel.StandardChannel];
                }
                else
                {
                    // The string encoder also records the reverse mapping, so the decoder can
                    // return the enum name.
                    var friendlyName = ToMathematicalExpressionFriendlyString(channel.StandardChannel.ToString());
                    expressionFriendlyNames1.Add(channel.StandardChannel, friendlyName);
                    return friendlyName;
                }
            }
            else if (channel.StandardChannel2 != Melmevo.DataSource.VBoxChannel2.None)
            {
                if (expressionFriendlyNames2.ContainsKey(channel.StandardChannel2))
                {
                    return expressionFriendlyNames2[channel.StandardChannel2];
                }
                else
                {
                    // StandardChannel2 names are used as the enum text without encoding and are
                    // not added to ExpressionToElementCache.
                    var friendlyName = channel.StandardChannel2.ToString();
                    expressionFriendlyNames2.Add(channel.StandardChannel2, friendlyName);
                    return friendlyName;
                }
            }
            else
            {
                if (expressionFriendlyNames3.ContainsKey(channel.Name))
                {
                    return expressionFriendlyNames3[channel.Name];
                }
                else
                {
                    var friendlyName = ToMathematicalExpressionFriendlyString(channel.Name);
                    expressionFriendlyNames3.Add(channel.Name, friendlyName);
                    return friendlyName;
                }
            }
        }

        public static string FromMathematicalExpressionFriendlyString(this string mathematicFriendlyName)
        {
            // A cached name is returned unless it equals its key; an identity entry falls through
            // and the text is decoded again.
            if (ExpressionToElementCache.ContainsKey(mathematicFriendlyName)&& ExpressionToElementCache[mathematicFriendlyName]!=mathematicFriendlyName)
            {
                return ExpressionToElementCache[mathematicFriendlyName];
            }
            string channelName = mathematicFriendlyName;
            // Reverses the tokens, operator words first and then the fixed ones, so
            // Speed_space_kmh becomes Speed kmh.
            foreach (Operators item in Enum.GetValues(typeof(Operators)))
            {
                OperatorDetailAttribute operatorDetail = typeof(Operators).GetMember(item.ToString())[0].GetCustomAttributes(typeof(OperatorDetailAttribute), false)[0] as OperatorDetailAttribute;
                channelName = channelName.Replace("_" + item.ToString() + "_", operatorDetail.OperatorText);
            }
            channelName = channelName.Replace("_dot_", ".");
            channelName = channelName.Replace("_space_", " ");
            channelName = channelName.Replace("_backslash_", "\\");
            channelName = channelName.Replace("_openbracket_", "(");
            channelName = channelName.Replace("_closebracket_", ")");
            channelName = channelName.Replace("_comma_", ",");
            channelName = channelName.Replace("_hashsymbol_", "#");
            channelName = channelName.Replace("_atsymbol_", "@");
            channelName = channelName.Replace("_semicolonsymbol_", ";");
            channelName = channelName.Replace("_carriagereturn_", "\r");
            channelName = channelName.Replace("_newline_", "\n");
            // The decoded result is stored, replacing any identity entry.
            if (ExpressionToElementCache.ContainsKey(mathematicFriendlyName))
            {
                ExpressionToElementCache[mathematicFriendlyName] = channelName;
            }
            else
            {
                ExpressionToElementCache.Add(mathematicFriendlyName, channelName);
            }
            return channelName;
        }
    }
}
