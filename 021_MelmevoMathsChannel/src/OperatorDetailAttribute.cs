/*
 * Attribute on Operators enum fields giving an operator's text and whether it is custom, meaning
 * ExpressionEvaluator rewrites it into a function call.
 */
using System;

namespace Melmevo.MathsChannel
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class OperatorDetailAttribute : Attribute
    {
        /// <summary>
        /// Used whole for rewriting and name encoding; only its first and last characters become
        /// separators.
        /// </summary>
        private readonly string operatorText;
        private readonly bool customOperator;

        public OperatorDetailAttribute(string operatorText, bool isCustomOperator)
        {
            this.operatorText = operatorText;
            this.customOperator = isCustomOperator; 
        }

        // This is a positional argument
        public string OperatorText
        {
            get
            {
                return operatorText;
            }
        }

        // This is a positional argument
        public bool CustomOperator
        {
            get
            {
                return customOperator;
            }
        }
    }
}
