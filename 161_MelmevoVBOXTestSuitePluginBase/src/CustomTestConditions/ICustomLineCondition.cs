/*
 * Contract for a custom line condition that exposes a settable description of its source.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.CustomTestConditions
{
    public interface ICustomLineCondition
    {
        string SourceDescription { get; set; }
    }
}
