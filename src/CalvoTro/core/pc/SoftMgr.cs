using System;
using System.IO;

namespace CalvoTro.core.pc
{
    /// <summary>
    /// 安装目录所在磁盘的信息.
    /// </summary>
    public class SoftMgr
    {
        private static SoftMgr instance = new SoftMgr();

        public static SoftMgr getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Free space open to the user on the drive that holds dir, in GB to one decimal.
        /// </summary>
        public double getInstallDirCanUseSize(string dir)
        {
            DriveInfo drive = new DriveInfo(dir);
            return Math.Round(drive.AvailableFreeSpace / 1073741824.0, 1);
        }
    }
}
