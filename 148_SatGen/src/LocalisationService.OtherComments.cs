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
        // Texts are read from the BaseDialogStrings resources in the App assembly, using the
        // current UI culture.
        this.resourceManager = new ResourceManager("Melmevo.SatGen.BaseDialog.BaseDialogStrings", typeof(Melmevo.SatGen.App).Assembly);
    }

    #endregion

    #region Methods

    /// <inheritdoc/>
    public string GetString(string resourceKey)
    {
        // When no resource matches, the key is returned unchanged, so this method never returns
        // null.
        return this.resourceManager.GetString(resourceKey) ?? resourceKey;
    }

    #endregion
}
