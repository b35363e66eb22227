/*
 * Attribute on MathFunction enum fields giving each function's argument count, a trig flag, and
 * whether ExpressionEvaluator registers its own implementation for it.
 */
using System;

namespace Melmevo.MathsChannel
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FunctionDetailsAttribute : Attribute
    {
        private bool isTrigFunction;

        public FunctionDetailsAttribute(int numberOfArguments, bool isTrigFunction, bool iscustomfunction)
        {
            this.numberOfArguments = numberOfArguments;
            this.isTrigFunction = isTrigFunction;
            this.isCustomFunction = iscustomfunction;
        }

        /// <summary>
        /// ExpressionEvaluator registers custom functions only for counts of 1, 2 and 3.
        /// </summary>
        public int NumberOfArguments
        {
            get { return numberOfArguments; }
        }
        public bool IsTrigFunction
        {
            get
            {
                return isTrigFunction;
            }
        }
        public bool IsCustomFunction
        {
            get
            {
                return isCustomFunction;
            }
        }
        private int numberOfArguments;
        private bool isCustomFunction;
    }
}
