/*
 * Declares hooks for resolving named functions and parameters while NCalc evaluates an expression.
 */
using NCalc;
using System;


namespace Melmevo.MathsChannel
{
    [CLSCompliant(false)]
    public interface ICustomFunctionExtender
    {
        void EvaluateFunction(string name, FunctionArgs args);

        void EvaluateParameter(string name, ParameterArgs args);
    }
}
