/*
 * Variant of the VBox II view model with an on-demand GPS engine, a fixed VBox II engine type and
 * no output configuration.
 */
using System.ComponentModel.Composition;

namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    public class VBoxIILiteViewModel : VBoxIIViewModel
    {
        #region Constructor
        [ImportingConstructor]
        public VBoxIILiteViewModel([Import("ModuleSetup")]ModuleSetup moduleSetup)
            : base(moduleSetup)
        {
        }
        #endregion

        public override GpsEngine Gps
        {
            // Created on first read and cached in gps, so later reads reuse one engine.
            get { return gps ?? (gps = new GpsEngine(this, GetGpsRevisionCallBack, null)); }
            set { base.Gps = value; }
        }

        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            gpsRevision = this.Port.GetGpsRevision();

            // Always VBox II, whatever revision string the port returned.
            return GpsEngineType.VBoxII;
        }

        public override OutputConfigure OutputConfigure
        {
            get { return null; }
        }
    }
}
