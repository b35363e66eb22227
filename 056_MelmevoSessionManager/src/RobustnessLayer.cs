/*
 * Carries three settable strings, Type, Code and Parameter, without logic.
 */
namespace Melmevo.SessionManager
{
    public class RobustnessLayer
    {
        public string Type { get; set; }
        public string Code { get; set; }
        public string Parameter { get; set; }
    }
}
