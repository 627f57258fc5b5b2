/*
 * Checks the recursive folder search of FilesAndFoldersUtils with a name pattern.
 */
using System.IO;
using VisuPress.FilesAndFolders;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    public class FilesAndFoldersUtilsTests
    {
        [Fact]
        public void GetDirectories_AllDirectoriesFindsMatchesBeneathFoldersThatDoNotMatch()
        {
            using var temp = new TempFolder();
            Directory.CreateDirectory(Path.Combine(temp.Path, "1001", "24122023_153045"));
            Directory.CreateDirectory(Path.Combine(temp.Path, "24122023_160000"));

            // The match nested under the non-matching folder '1001' is found too, and the expected
            // array also fixes the order, with the top-level match first.
            Assert.Equal(new[] { Path.Combine(temp.Path, "24122023_160000"), Path.Combine(temp.Path, "1001", "24122023_153045") },
                FilesAndFoldersUtils.GetDirectories(temp.Path, "2412*", SearchOption.AllDirectories));
        }
    }
}
