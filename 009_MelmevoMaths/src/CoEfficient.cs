using Microsoft.SolverFoundation.Common;
using Microsoft.SolverFoundation.Services;
using System.Collections.Generic;

namespace Melmevo.Maths
{
    public class CoEfficient
    {
        /// <summary>
        /// Initial value before the Solver is calculating
        /// </summary>
        private double initialGuess;

        /// <summary>
        /// Final resulted value after the Solver has calculated
        /// </summary>
        private double finalValue;

        /// <summary>
        /// Defines the co-efficient variable is positive or negative value
        /// </summary>
        private Domain domain;

        /// <summary>
        /// Friendly name of variable
        /// </summary>
        private string name;

        /// <summary>
        /// Created on first read only, so every read of Descision returns the same Decision that
        /// the model holds.
        /// </summary>
        private Decision descision;

        private bool decisionPopulated;

        /// <summary>
        /// NaN means no initial guess, so the solver picks its own starting value.
        /// </summary>
        public CoEfficient(string name, Domain domain, double initialGuess = double.NaN)
        {
            this.name = name;
            this.domain = domain;
            this.initialGuess = initialGuess;
        }

        internal Decision Descision
        {
            get
            {
                if (!decisionPopulated)
                {
                    decisionPopulated = true;
                    descision = new Decision(domain, name);
                    if (!double.IsNaN(initialGuess))
                    {
                        // Converted to Rational because that is the value type SetInitialValue
                        // takes.
                        descision.SetInitialValue((Rational)initialGuess);
                    }
                    // Bound to this instance so PropagateDecisions writes the solved value into
                    // FinalValue.
                    descision.SetBinding(new List<CoEfficient>() { this }, "FinalValue");
                }
                return descision;
            }
        }

        public double FinalValue { get => finalValue; set => finalValue = value; }
    }
}
