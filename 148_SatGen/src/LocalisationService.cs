using Melmevo.SatGen.Core;
using System.Resources;

/// <summary>
/// Localisation service.
/// </summary>
internal class LocalisationService : ILocalisationService
{
    #region Fields

    /// <summary>
    /// The resource manager.
    /// </summary>
    private readonly ResourceManager resourceManager;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LocalisationService"/> class.
    /// </summary>
    public LocalisationService()
    {
        // Strings come from the BaseDialogStrings resources embedded in the App assembly and are
        // resolved for the current UI culture.
        this.resourceManager = new ResourceManager("Melmevo.SatGen.BaseDialog.BaseDialogStrings", typeof(Melmevo.SatGen.App).Assembly);
    }

    #endregion

    #region Methods

    /// <inheritdoc/>
    public string GetString(string resourceKey)
    {
        // A missing key yields the key itself rather than null, so callers always get a
        // displayable string.
        return this.resourceManager.GetString(resourceKey) ?? resourceKey;
    }

    #endregion
}
