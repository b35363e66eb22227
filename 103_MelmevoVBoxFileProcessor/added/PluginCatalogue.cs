namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Melmevo.FileRoutines.MelmevoDataFile.File;

    /// <summary>
    /// The plug-ins and exports found in a folder through MEF: view models exported by
    /// <see cref="VBoxFileProcessorPluginAttribute"/> and views by
    /// <see cref="VBoxFileProcessorPluginUIAttribute"/>, paired by their product code, and the
    /// exports marked by <see cref="Persistence.FileProcessorExportAttribute"/>.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class PluginCatalogue : IDisposable
    {
        private readonly AggregateCatalog catalog = new AggregateCatalog();
        private readonly CompositionContainer container;

        /// <summary>
        /// Reads every assembly of <paramref name="folder"/>. A plug-in whose types cannot all be
        /// loaded (a dependency missing) still gives the exports of the types that load; a view
        /// model left without its view shows in <see cref="ViewModelsWithoutView"/>.
        /// </summary>
        public PluginCatalogue(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(c => c != null).ToArray();
                }

                this.catalog.Catalogs.Add(new TypeCatalog(types));
            }

            this.container = new CompositionContainer(this.catalog);
        }

        public IEnumerable<Lazy<VBoxFileProcessorPluginBase, IProductIdentifier>> ViewModels =>
            this.container.GetExports<VBoxFileProcessorPluginBase, IProductIdentifier>();

        public IEnumerable<Lazy<object, IProductIdentifierUI>> Views =>
            this.container.GetExports<object, IProductIdentifierUI>(VBoxFileProcessorPluginUIAttribute.ContractName);

        /// <summary>The exports (file types the output can be saved as) of the same folder.</summary>
        public IEnumerable<Persistence.FileProcessorExportBase> Exports =>
            this.container.GetExportedValues<Persistence.FileProcessorExportBase>();

        /// <summary>Product codes of the view models that have no view, so cannot be shown.</summary>
        public IEnumerable<string> ViewModelsWithoutView =>
            this.ViewModels.Select(c => c.Metadata.ProductIdentifier).Except(this.Views.Select(c => c.Metadata.ProductIdentifier)).ToList();

        /// <summary>
        /// A new plug-in of <paramref name="pluginType"/> for another plug-in's own use, checked
        /// against that plug-in's incoming data where it gives some; it raises no chain-wide data
        /// changes. A plug-in interface (<c>IWindowSmoothPlugin</c>, <c>IVehicleSeparation</c>, ...)
        /// is the plug-in of this folder that implements it; the new plug-in reaches others the
        /// same way.
        /// </summary>
        public VBoxFileProcessorPluginBase GetOtherPlugin(Type pluginType, Details incomingData)
        {
            Type type = pluginType.IsAbstract
                ? this.catalog.Parts.Select(c => System.ComponentModel.Composition.ReflectionModel.ReflectionModelServices.GetPartType(c).Value).FirstOrDefault(c => pluginType.IsAssignableFrom(c) && !c.IsAbstract)
                : pluginType;
            if (type == null)
            {
                throw new InvalidOperationException(pluginType.Name);
            }

            var plugin = (VBoxFileProcessorPluginBase)Activator.CreateInstance(type);
            plugin.UsedInternallyByAnotherPlugin = true;
            plugin.GetOtherPlugin = this.GetOtherPlugin;
            if (incomingData != null)
            {
                plugin.CheckIncomingData(incomingData, false);
            }

            return plugin;
        }

        public void Dispose()
        {
            this.container.Dispose();
            this.catalog.Dispose();
        }
    }
}
