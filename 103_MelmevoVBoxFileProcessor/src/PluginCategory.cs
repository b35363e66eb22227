namespace Melmevo.VBoxFileProcessor
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Melmevo.Core;

    #endregion

    /// <summary>
    /// Defines an instance of the <see cref="PluginCategory"/> class.
    /// </summary>
    [CLSCompliant(false)]
    public class PluginCategory
    {
        /// <summary>
        /// Defines the category name.
        /// </summary>
        private readonly string categoryName;

        /// <summary>
        /// Defines the plugins.
        /// </summary>
        private readonly IEnumerable<Plugin> plugins;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginCategory"/> class.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="plugins">The plugins.</param>
        public PluginCategory(Category category, IEnumerable<Plugin> plugins)
        {
            // The name is resolved once here, so it does not change if the culture changes later.
            this.categoryName = category.LocalisedString(false);
            // The sequence is kept as given, not copied. If it is a deferred query, it runs again
            // each time Plugins is enumerated.
            this.plugins = plugins;
        }

        /// <summary>
        /// Gets the category name.
        /// </summary>
        public string CategoryName
        {
            get
            {
                return this.categoryName;
            }
        }

        /// <summary>
        /// Gets the plugins.
        /// </summary>
        public IEnumerable<Plugin> Plugins
        {
            get { return this.plugins; }
        }
    }
}
