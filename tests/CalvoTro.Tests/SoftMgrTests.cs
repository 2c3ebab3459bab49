/*
 * Checks that the free-space figure for a new temporary folder matches its drive's available space
 * in GB, rounded to one decimal.
 */
using System;
using System.IO;
using CalvoTro.core.pc;
using Xunit;

namespace CalvoTro.Tests
{
    public class SoftMgrTests
    {
        [Fact]
        public void canUseSizeIsFreeSpaceOfTheFolderDriveInGb()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;

            double size = SoftMgr.getInstance().getInstallDirCanUseSize(dir);

            double expected = new DriveInfo(dir).AvailableFreeSpace / 1073741824.0;
            // Rounding an already rounded value changes nothing, which proves one decimal.
            Assert.Equal(Math.Round(size, 1), size);
            Assert.InRange(size, expected - 0.1, expected + 0.1);
            Directory.Delete(dir);
        }
    }
}
