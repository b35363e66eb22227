using Melmevo.FileRoutines;
using Xunit;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Tests.FileRoutines
{
    public class RecordIdTests
    {
        /// <summary>
        /// A record that the set-up UIs also name otherwise (AdasTarget_1, ADASTarget1Data,
        /// ADASSignPostData) keeps the groups its record attribute gives, whichever name its value
        /// reads as.
        /// </summary>
        [Fact]
        public void ARecordWithOtherNamesKeepsItsGroups()
        {
            Assert.True(RecordId.AdasTarget1.IsInGroup(UIChannelGroup.ADAS));
            Assert.True(RecordId.ADASSignPostData.IsOnlyInGroup(UIChannelGroup.ADAS));
        }
    }
}
