/*
 * Tests two viewer helpers: FileInformation.GetFileMajorPart must match the major part of the
 * settings assembly's file-version attribute and give 0 for a missing file, and
 * ViewerConstants.AllowedZoom must accept 25 through 50000 inclusive.
 */
using System;
using System.IO;
using System.Reflection;
using FenvoRo;
using SMARTInkSettings;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        [Fact]
        public void FileMajorPartIsReadFromTheVersionResourceAndZeroForAMissingFile()
        {
            Assembly settings = typeof(FileInformation).Assembly;
            string version = settings.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            FileInformation info = new FileInformation();

            Assert.Equal(new Version(version).Major, info.GetFileMajorPart(settings.Location));
            // A new GUID name under the temp folder names a file that does not exist.
            Assert.Equal(0, info.GetFileMajorPart(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe")));
        }

        [Fact]
        public void AllowedZoomKeepsBothBoundsAndRefusesWhatLiesOutside()
        {
            Assert.True(ViewerConstants.AllowedZoom(25));
            Assert.True(ViewerConstants.AllowedZoom(50000));
            Assert.True(ViewerConstants.AllowedZoom(137.5));
            Assert.True(ViewerConstants.AllowedZoom(ViewerConstants.DefaultZoomValue));
            // Values just past each bound must be refused.
            Assert.False(ViewerConstants.AllowedZoom(24.99));
            Assert.False(ViewerConstants.AllowedZoom(50000.01));
        }
    }
}
