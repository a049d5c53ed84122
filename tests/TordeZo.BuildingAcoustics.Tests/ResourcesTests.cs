using System.Linq;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    public class ResourcesTests
    {
        // The file dialogs of src/MainView.xaml.cs join the program's filter prefix with the
        // library's pattern; a joined filter that is not "description|pattern" pairs makes the
        // dialog throw.
        [Fact]
        public void DialogFiltersJoinIntoDescriptionPatternPairs()
        {
            var filters = new[]
            {
                Properties.Resources.Filter_FileDialog + Core.Properties.Resources.Filter_Project,
                Properties.Resources.Filter_FileDialog + Core.Properties.Resources.Filter_Data,
                Properties.Resources.Filter_OpenFileDialog + Core.Properties.Resources.Filter_AllSupported,
                Properties.Resources.Filter_ExcelWorkbook + Core.Properties.Resources.Filter_AllFiles
            };

            foreach (var filter in filters)
            {
                var parts = filter.Split('|');
                Assert.True(parts.Length % 2 == 0 && parts.All(p => p.Trim().Length > 0), filter);
            }
        }
    }
}
