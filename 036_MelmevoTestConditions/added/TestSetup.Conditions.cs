using System.Collections.Generic;

namespace Melmevo.TestConditions
{
    public partial class TestSetup
    {
        public Condition StartCondition => startCondition;

        public Condition EndCondition => endCondition;

        public Condition ResetCondition => resetCondition;

        public Condition PreStartCondition => preStartCondition;

        public Condition PreEndCondition => preEndCondition;

        /// <summary>The condition that every sample of a run must meet.</summary>
        public Condition ValidationCondition => validationCondition;

        /// <summary>The start line of the run in progress; null while no run is in progress.</summary>
        public LineResult? CurrentStartLine => Running ? startLine : (LineResult?)null;

        /// <summary>The lines crossed so far in the run in progress.</summary>
        public List<LineResult> CurrentLineResults => lineResults;
    }
}
