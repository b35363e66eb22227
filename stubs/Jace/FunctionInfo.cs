// Stands in for Jace (FunctionInfo): a function known to the engine, by name.
using System;

namespace Jace
{
    public class FunctionInfo
    {
        public FunctionInfo(string functionName, int numberOfParameters, bool isOverWritable, Func<double[], double> function)
        {
            FunctionName = functionName;
            NumberOfParameters = numberOfParameters;
            IsOverWritable = isOverWritable;
            Function = function;
        }

        public string FunctionName { get; }

        /// <summary>Number of arguments the function takes; -1 for any number (one or more).</summary>
        public int NumberOfParameters { get; }

        /// <summary>Whether AddFunction may replace this function.</summary>
        public bool IsOverWritable { get; set; }

        public Func<double[], double> Function { get; }
    }
}
