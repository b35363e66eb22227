/*
 * The self-referencing generic gives each derived class its own static ParamsSet flag.
 */
namespace Melmevo.LabSat.Plugins.Model.APIParams {
    public class APIParamBase<T> where T : APIParamBase<T> {
        public static bool ParamsSet { get; set; }
    }
}
