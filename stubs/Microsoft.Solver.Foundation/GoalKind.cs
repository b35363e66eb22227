// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): GoalKind.
namespace Microsoft.SolverFoundation.Services
{
    public enum GoalKind
    {
        Maximize,
        Minimize
    }
}
