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
            Assert.Equal(0, info.GetFileMajorPart(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe")));
        }

        [Fact]
        public void AllowedZoomKeepsBothBoundsAndRefusesWhatLiesOutside()
        {
            Assert.True(DaltaTor.AllowedZoom(25));
            Assert.True(DaltaTor.AllowedZoom(50000));
            Assert.True(DaltaTor.AllowedZoom(137.5));
            Assert.True(DaltaTor.AllowedZoom(DaltaTor.DefaultZoomValue));
            Assert.False(DaltaTor.AllowedZoom(24.99));
            Assert.False(DaltaTor.AllowedZoom(50000.01));
        }
    }
}
