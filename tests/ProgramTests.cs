/*
 * Checks that the assembly carries the compiled XAML and image that start-up loads, and that
 * GetAppDLDir either creates the download folder or returns "" and logs when a file blocks the
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using loginbg;
using Xunit;

namespace loginbg.Tests
{
    public class ProgramTests
    {
        //启动要加载的资源：App 的 StartupUri、两个窗口和启动画面
        [Fact]
        public void ProgramCarriesWhatItsStartLoads()
        {
            List<string> names = new List<string>();
            // loginbg.g.resources is the WPF resource bundle, whose keys are lowercased paths, so
            // the names are matched in lowercase.
            using (Stream s = typeof(ComFunc).Assembly.GetManifestResourceStream("loginbg.g.resources"))
            using (ResourceReader reader = new ResourceReader(s))
            {
                foreach (System.Collections.DictionaryEntry entry in reader)
                {
                    names.Add((string)entry.Key);
                }
            }
            Assert.Contains("app.baml", names);
            Assert.Contains("mainwindow.baml", names);
            Assert.Contains("download.baml", names);
            Assert.Contains("images/111.png", names);
        }

        //下载目录建得了就给出目录，建不了（同名文件占着）给 "" 并记日志
        [Fact]
        public void DownloadDirIsMadeOrEmptyWithLoggedError()
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            string dir = Path.Combine(appDir, "download");
            string log = Path.Combine(appDir, "err.log");
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            // Both names start absent; File.Delete does not throw when the file is missing.
            File.Delete(dir);
            File.Delete(log);

            Assert.Equal(dir, ComFunc.GetAppDLDir());
            Assert.True(Directory.Exists(dir));

            Directory.Delete(dir, true);
            // A plain file named download makes CreateDirectory throw, so the failure branch runs
            // and the logged exception must mention the path.
            File.WriteAllText(dir, "");
            try
            {
                Assert.Equal("", ComFunc.GetAppDLDir());
                Assert.Contains(dir, File.ReadAllText(log));
            }
            finally
            {
                File.Delete(dir);
            }
        }
    }
}
