extern alias VBox3iModule;

using GalaSoft.MvvmLight.Messaging;
using Melmevo.DataSource;
using Melmevo.VBox.Setup;
using Xunit;
using Geodetic = Melmevo.Geodetics.Geodetic;
using LocalDatumSurvey = VBox3iModule::Melmevo.VBox.Setup.LocalDatumSurvey;

namespace Melmevo.Tests.SetupModules.VBox3i
{
    /// <summary>
    /// The VBOX 3i v3 module's (050) local datum survey: the points it takes come from the unit's
    /// live position.
    /// </summary>
    public class LocalDatumSurveyTests
    {
        [Fact]
        public void SetDatumAndTrackDirection_TakeTheUnitsCurrentPosition()
        {
            var survey = new LocalDatumSurvey("Local datum", null, null, null, false, LocalDatumSurveyType.LocalCoordinates, 0);
            try
            {
                Messenger.Default.Send<(byte, double, SolutionType, double, double, double, double)>((8, 0, default(SolutionType), 0, 0.9, -0.3, 120));
                survey.SetDatum.Execute(null);
                Messenger.Default.Send<(byte, double, SolutionType, double, double, double, double)>((8, 0, default(SolutionType), 0, 0.8, -0.2, 110));
                survey.SetTrackDirection.Execute(null);

                Assert.Equal(new Geodetic(0.9, -0.3, 120), survey.Datum);
                Assert.Equal(new Geodetic(0.8, -0.2, 110), survey.ReferenceHeading);
            }
            finally
            {
                survey.Dispose();
            }
        }
    }
}
