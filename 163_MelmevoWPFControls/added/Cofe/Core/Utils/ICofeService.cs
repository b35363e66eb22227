namespace Cofe.Core.Utils
{
    /// <summary>
    /// Marks a service of the Cofe utilities (such as IParamParser).
    /// </summary>
    interface ICofeService
    {
    }
}
