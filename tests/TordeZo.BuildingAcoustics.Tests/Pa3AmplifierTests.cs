/*
 * Runs an amplifier scan with nothing answering, then expects it to report not found and leave Ip
 * null.
 */
using System.Threading.Tasks;
using TordeZo.BuildingAcoustics.PA3Amplifier;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    [Collection("Pa3")]
    public class Pa3AmplifierTests
    {
        [Fact]
        public async Task ScanWithoutAnnouncementEndsUnfound()
        {
            Assert.False(await Pa3Amplifier.Scan());
            Assert.Null(Pa3Amplifier.Ip);
        }
    }
}
