/*
 * Lists the selectable overlap values, each numbered by its signed percentage so the integer can
 * be used directly. The attributes name the resource strings that give each value its localized
 * description.
 */
namespace Melmevo.SessionManager
{
    public enum EuroNcapOverlap
    {
        [Melmevo.Core.LocalizableDescription("EuroNcapOverlapMinus75", typeof(Properties.Resources))]
        Minus75 = -75,

        [Melmevo.Core.LocalizableDescription("EuroNcapOverlapMinus50", typeof(Properties.Resources))]
        Minus50 = -50,

        [Melmevo.Core.LocalizableDescription("EuroNcapOverlapPlus50", typeof(Properties.Resources))]
        Plus50 = 50,

        [Melmevo.Core.LocalizableDescription("EuroNcapOverlapPlus75", typeof(Properties.Resources))]
        Plus75 = 75,

        [Melmevo.Core.LocalizableDescription("EuroNcapOverlapFull", typeof(Properties.Resources))]
        Full = 100
    }
}
