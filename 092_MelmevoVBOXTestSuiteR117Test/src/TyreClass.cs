/*
 * Enumerates three tyre classes with the values 1 to 3.
 */
namespace Melmevo.VBOXTestSuite.R117Test;

public enum TyreClass
{
    /// <summary>
    /// Starting at 1 means the default value 0 is no named class.
    /// </summary>
    C1 = 1,
    C2,
    C3
}
