/*
 * Declares the read-only description of a product: its string identifier, display name and whether
 * it must be registered.
 */
using System.Diagnostics.CodeAnalysis;

namespace Melmevo.VBoxFileProcessor
{
    public interface IProductIdentifier
    {
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string", Justification = "Product has a string identifier to specify the version")]
        string ProductIdentifier { get; }

        string ProductName { get; }

        bool RequiresRegistration { get; }
    }
}
