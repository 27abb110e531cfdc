/*
 * Shared helpers that append timestamped exceptions to err.log beside the program and create or
 * return the download folder beside it, with GetAppDLDir sending its own failure to ErrLog and
 * returning "".
 */
using System;
using System.IO;

namespace loginbg
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class ComFunc
    {
        static string appDir = AppDomain.CurrentDomain.BaseDirectory; //程序所在目录

        static object logLock = new object();

        /// <summary>
        /// 把时间和异常写进程序旁的 err.log
        /// </summary>
        public static void ErrLog(Exception e)
        {
            // The lock stops appends from several threads from interleaving in err.log.
            lock (logLock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(appDir, "err.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + e + Environment.NewLine);
                }
                catch (Exception)
                {
                    //日志写不进去时不能让下载线程崩溃
                }
            }
        }

        /// <summary>
        /// 程序旁的下载目录，没有就建；建不了返回 ""
        /// </summary>
        public static string GetAppDLDir()
        {
            string dir = Path.Combine(appDir, "download");
            try
            {
                // CreateDirectory returns without error when the folder already exists, so
                // repeated calls give the same path.
                Directory.CreateDirectory(dir);
                return dir;
            }
            catch (Exception e)
            {
                ErrLog(e);
                return "";
            }
        }
    }
}
