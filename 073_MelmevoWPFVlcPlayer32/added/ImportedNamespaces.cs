// Namespaces that the player's code imports but from which it uses no type; declaring them lets
// those using directives resolve.
namespace Melmevo.Core.Error { }
namespace Melmevo.Core.Extensions { }
