/*
 * Checks that config values written through InITools read back, including a folder path containing
 * an equals sign, and that a key never written reads empty.
 */
using CalvoTro.core.utils;
using Xunit;

namespace CalvoTro.Tests
{
    public class InIToolsTests
    {
        [Fact]
        public void installFolderSavedAsDpReadsBackAfterInitSteps()
        {
            // WindowInstall: INIT=1 on open, DP on Install; DpWork: INIT=2 when done; InstallOK reads DP.
            InITools.WriteConf("INIT", "1");
            // ReadConf keeps everything after the first "DP=" prefix, so the later "=" stays in
            // the value.
            LannevikConfig.INSTALL_DIR = @"D:\AI 模型\a=b";
            InITools.WriteConf("DP", LannevikConfig.INSTALL_DIR);
            InITools.WriteConf("INIT", "2");

            LannevikConfig.INSTALL_DIR = InITools.ReadConf("DP");

            Assert.Equal(@"D:\AI 模型\a=b", LannevikConfig.INSTALL_DIR);
            Assert.Equal("2", InITools.ReadConf("INIT"));
        }

        [Fact]
        public void keyNeverWrittenReadsEmpty()
        {
            Assert.Equal("", InITools.ReadConf("NEVER_WRITTEN"));
        }
    }
}
