namespace Melmevo.CanPackage
{
    /// <summary>
    /// The catalogue (format) version of a vehicle database package: the first byte of the
    /// decrypted file.
    /// </summary>
    public enum PackageVersion
    {
        Version1 = 1,
        Version2Only = 2,
        Version4 = 4,
        Version5 = 5,
    }
}
