using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.MathsChannel;
using Melmevo.Utilities;
using Melmevo.WPF.Controls.Properties;
using System.Globalization;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// This class takes a string and parses it for only the elements that can be
    /// viewed by expression editors, so indluding brackets, standardchannels, etc.
    /// </summary>
    internal class TextToExpressionParser
    {
        /// <summary>
        /// Supplies the known channel and column elements that parsed text is matched against.
        /// </summary>
        private IExpressionBuilder parentExpressionBuilder;

        public TextToExpressionParser(IExpressionBuilder ExpressionBuilder)
        {
            this.parentExpressionBuilder = ExpressionBuilder;
        }

        /// <summary>
        /// Builds a Collection of <see cref="ExpressionElement"/>s from the given text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public List<ExpressionElement> GetElementsFromText(string text)
        {
            // Elements are returned in the order they are found by earliest position, repeated
            // until no channel, additional channel or column prefix is left in the text.
            List<ExpressionElement> result = new List<ExpressionElement>();

            if (!string.IsNullOrEmpty(text))
            {
                ExpressionElement element;
                int subStringStartIndex;
                element = GetFirstElementFromText(text, out subStringStartIndex);

                while (element != null)
                {
                    string oldText = text;
                    // Only channel and column elements are found, so operators, methods and
                    // numbers in the text never become elements here.
                    if (text == element.InsertText)
                    {
                        // Need to clear the input string as the end of a string cannot terminate
                        // with an expression seperator (see below) from the sub string.
                        text = string.Empty;
                    }
                    else
                    {
                        // Each match is cut out of the text so the next search finds the next
                        // element; when the element sits at the edge or between separators its
                        // neighbouring separators are kept.
                        foreach (char ExpressionSeperator in ExpressionEvaluator.seperators)
                        {
                            // Clear out any expression seperators either side the element
                            // we have added previously so on the next iteration it will 
                            // not realise some intermediate string has been missed out.
                            if (text.StartsWith(element.InsertText + ExpressionSeperator.ToString()))
                            {
                                text = text.Substring(element.InsertText.Length);
                            }

                            if(text.EndsWith(ExpressionSeperator.ToString() + element.InsertText))
                            {
                                text = text.Substring(0, text.Length - element.InsertText.Length);
                            }

                            foreach (char ExpressionSeperator2 in ExpressionEvaluator.seperators)
                            {
                                string blockBeingUsed = ExpressionSeperator.ToString() + element.InsertText + ExpressionSeperator2.ToString();
                                text = text.Replace(blockBeingUsed, ExpressionSeperator.ToString() + ExpressionSeperator2.ToString());
                                // The second Replace handles occurrences that overlapped the first
                                // pass, such as a shared separator between two copies of the
                                // element.
                                text = text.Replace(blockBeingUsed, ExpressionSeperator.ToString() + ExpressionSeperator2.ToString());
                            }
                        }
                    }

                    // If no separator-bounded removal happened, every occurrence is removed;
                    // without this the loop would find the same element forever.
                    if (text == oldText)
                    {
                        // There are no expression seperators either side of this element,
                        // so will miss it out if we dont remove the text.
                        text = text.Replace(element.InsertText, string.Empty);
                        
                    }

                    result.Add(element);
                    element = GetFirstElementFromText(text, out subStringStartIndex);
                }
            }

            return result;
        }


        /// <summary>
        /// Gets the first element from the string.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textStartIndex"></param>
        /// <returns></returns>
        public ExpressionElement GetFirstElementFromText(string text, out int textStartIndex)
        {
            // The culture switch below is restored on every exit, including when an exception is
            // thrown.
            text = text.GetTextAsDefaultCulture();

            //This ensures when evaluated, any numbers i.e. 123.4 are converted using the '.' deciamal separator.
            System.Globalization.CultureInfo oldCulture = new CultureInfo(CultureInfo.CurrentCulture.Name);
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
            

            textStartIndex = text.Length;
            ExpressionElement result = null;

            ExpressionElementType elementType = ExpressionElementType.StandardChannel;
            ElementMode elementMode = ElementMode.Current;

            // Column Prefixes for Standard, Additional and Column channels.
            int firstElementIndex = GetIndexOfElementFromtext(text, ExpressionElementType.StandardChannel);
            int secondElementIndex = GetIndexOfElementFromtext(text, ExpressionElementType.AdditionalChannel);
            int thirdElementIndex = GetIndexOfElementFromtext(text, ExpressionElementType.Column);
            // Keeps the smallest non-negative index; on a tie the earlier argument wins, so
            // standard beats additional beats column.
            firstElementIndex = TakeFirstNonNegativeIndex(firstElementIndex, secondElementIndex);
            firstElementIndex = TakeFirstNonNegativeIndex(firstElementIndex, thirdElementIndex);
            
            if (firstElementIndex == -1)
            {
                System.Globalization.CultureInfo.CurrentCulture = oldCulture;
                return result;
            }

            if (firstElementIndex == secondElementIndex)
            {
                elementType = ExpressionElementType.AdditionalChannel;
            }
            else if(firstElementIndex == thirdElementIndex)
            {
                elementType = ExpressionElementType.Column;
            }
            // End Column Prefix.
            
            // Mode Prefixes
            foreach (ElementMode enumValue in (ElementMode[])Enum.GetValues(typeof(ElementMode)))
            {
                if (enumValue != ElementMode.Current)
                {
                    secondElementIndex = GetIndexOfElementFromtext(text, elementType, enumValue);
                    firstElementIndex = TakeFirstNonNegativeIndex(firstElementIndex, secondElementIndex);

                    // Equal to the current best also on ties, so a later enum value with the same
                    // index overrides an earlier one.
                    if (firstElementIndex == secondElementIndex)
                    {
                        elementMode = enumValue;
                    }
                }
            }

            textStartIndex = firstElementIndex;

            result = GetElementFromTextAtGivenIndex(text, textStartIndex, elementMode, elementType);

            return result;
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = oldCulture;
            }
        }

        /// <summary>
        /// Gets the first non negative (position)/Max index position from 2 ints that represent the location within a string.
        /// </summary>
        /// <param name="firstIndex"></param>
        /// <param name="secondIndex"></param>
        /// <returns></returns>
        public int TakeFirstNonNegativeIndex(int firstIndex, int secondIndex)
        {
            // Returns -1 only when both inputs are -1; otherwise the smaller non-negative index,
            // the first on a tie.
            if (secondIndex == -1)
            {
                return firstIndex;
            }
            else
            {
                if (firstIndex == -1 || secondIndex < firstIndex)
                {
                    return secondIndex;
                }
                else
                {
                    return firstIndex;
                }
            }
        }

        /// <summary>
        /// Returns the 'INDEX' within the given string that an element occurs i.e. "std_Speed_MPH" would have an index of 4, or -1 if not present.
        /// </summary>
        /// <returns></returns>
        public int GetIndexOfElementFromtext(string text, ExpressionElementType expressionElementType, ElementMode elementMode = ElementMode.Current)
        {
            string elementStartString;

            switch (expressionElementType)
            {
                case ExpressionElementType.AdditionalChannel:
                    elementStartString = ExpressionElement.ADDITIONAL_CHANNEL_PREFIX;
                    break;
                case ExpressionElementType.StandardChannel:
                    elementStartString = ExpressionElement.STANDARD_CHANNEL_PREFIX;
                    break;
                case ExpressionElementType.Column:
                    elementStartString = ExpressionElement.COLUMN_PREFIX;
                    break;
                default:
                    return -1;
            }

            string elementEndString = ExpressionElement.ElementPrefixFromMode(elementMode);
            // Finds mode prefix plus type prefix, e.g. Average and standard give "avg_std_"; -1
            // when absent or for other element types.
            return text.IndexOf(elementEndString + elementStartString);
        }


        /// <summary>
        /// Based on the ElementMode and the Location of the string, retrieves the best element that represents the target.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="elementStartIndex"></param>
        /// <param name="elementMode"></param>
        /// <param name="expressionElementType"></param>
        /// <returns></returns>
        public ExpressionElement GetElementFromTextAtGivenIndex(string text, int elementStartIndex, ElementMode elementMode, ExpressionElementType expressionElementType)
        {
            ExpressionElement result = null;
            List<ExpressionElement> targetElements;
            string elementStartString = "";

            switch (expressionElementType)
            {
                case ExpressionElementType.AdditionalChannel:
                    elementStartString = ExpressionElement.ADDITIONAL_CHANNEL_PREFIX;
                    targetElements = this.parentExpressionBuilder.AdditionalChannelElements;
                    break;
                case ExpressionElementType.StandardChannel:
                    elementStartString = ExpressionElement.STANDARD_CHANNEL_PREFIX;
                    targetElements = this.parentExpressionBuilder.StandardChannelElements;
                    break;
                case ExpressionElementType.Column:
                    elementStartString = ExpressionElement.COLUMN_PREFIX;
                    targetElements = this.parentExpressionBuilder.UnfilteredElements.Where((ExpressionElement c) => { return c.Type == ExpressionElementType.Column;}).ToList();
                    break;
                default:
                    return null;
            }

            // Get text as invariant culture so that e.g. 123.4 can be treated as a number.
            text = text.GetTextAsDefaultCulture();


            string elementEndString = ExpressionElement.ElementPrefixFromMode(elementMode);
            // Skips both prefixes; the name runs up to the first separator or the end of the text.
            string channelNameAfterElementString = text.Substring(elementStartIndex + elementEndString.Length + elementStartString.Length);
            channelNameAfterElementString = new string(channelNameAfterElementString.TakeWhile(c => ! ExpressionEvaluator.seperators.Contains(c)).ToArray());


            if (expressionElementType == ExpressionElementType.StandardChannel ||
                expressionElementType == ExpressionElementType.AdditionalChannel)
            {
                // Compares the full prefixed text with each known element's InsertText under the
                // parsed mode, so group suffixes must match exactly.
                string remainingElementString = elementEndString + elementStartString + channelNameAfterElementString;
                if (targetElements != null)
                {
                    foreach (ExpressionElement element in targetElements)
                    {
                        if (element != null)
                        {
                            ExpressionElement temp = element.Clone() as ExpressionElement;
                            temp.Mode = elementMode;
                            if (remainingElementString == temp.InsertText)
                            {
                                result = temp;
                                break;
                            }
                        }
                    }
                }
            }
            else if (expressionElementType == ExpressionElementType.Column)
            {
                // The insert text works differently for columns, in that it does not attach the col prefix.
                string remainingElementString = channelNameAfterElementString;
                if (targetElements != null)
                {
                    foreach (ExpressionElement element in targetElements)
                    {
                        if (element != null)
                        {
                            ExpressionElement temp = element.Clone() as ExpressionElement;
                            if (remainingElementString == temp.ChannelName)
                            {
                                result = temp;
                                break;
                            }
                        }
                    }
                }
            }

            // If no element can be retrieved from the existing elements, create one.
            if (result == null)
            {
                int channelGroupId = 0;

                if(channelNameAfterElementString.Contains(ExpressionElement.CHANNEL_GROUPID_SEPARATOR))
                {
                    string[] valueSplit = channelNameAfterElementString.Split(new string[] { ExpressionElement.CHANNEL_GROUPID_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);

                    channelNameAfterElementString = valueSplit[0];

                    if(valueSplit.Length > 1)
                    {
                        // Convert.ToInt32 throws when the text after the group separator is not an
                        // integer.
                        channelGroupId = Convert.ToInt32(valueSplit[1]);                        
                    }
                }

                result = new ExpressionElement(channelNameAfterElementString, expressionElementType != ExpressionElementType.Column ? channelNameAfterElementString.FromMathematicalExpressionFriendlyString() : Resources.MissingColumn, Resources.ExpressionElementChannelUnavailable, expressionElementType, true, channelGroupId);
                result.Mode = elementMode;
            }

            return result;
        }
    }
}
