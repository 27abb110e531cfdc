/*
 * Shows a window that lists downloads and fetches each one on its own thread. DownFile builds a
 * row on a Canvas with a title, a progress bar and a status text, adds it to sp, stores the
 * controls on the passed DL and starts DownloadFile. DownloadFile streams the HTTP response to a
 * file in the app download directory and adds to the DL's byte counters, while a 500 ms timer
 * marshals UpdateSpeed and UpdateProgress onto the UI thread to show speed, progress and
 * completion. On failure the status text becomes a red retry link whose handler removes the row
 * and calls DownFile again. GetInstance keeps one shared window until it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Net;
using System.Threading;
using System.IO;
using System.ComponentModel;

namespace loginbg
{
    /// <summary>
    /// Download.xaml 的交互逻辑
    /// </summary>
    public partial class Download : Window
    {
        /// <summary>
        /// Shared window handed out by GetInstance; OnClosing sets it back to null.
        /// </summary>
        static Download staticInstance;

        /// <summary>
        /// These delegates wrap UI methods for Dispatcher.Invoke, because the worker thread and the
        /// timer callback cannot touch controls directly.
        /// </summary>
        private delegate void TitleUpdater(DL data);

        private delegate void StatusUpdater(DL data);

        private delegate void ProgressUpdater(DL data);

        public Download()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 多线程下载
        /// </summary>
        public void DownFile(DL tdl)
        {
            TextBlock tb = new TextBlock(); //资源名称
            tb.Text = tdl.title;
            tb.SetValue(Canvas.TopProperty, 10.0);
            // Names are a prefix plus urlMd5, so the same urlMd5 cannot be registered twice;
            // reDownload unregisters all four names before calling DownFile again.
            this.RegisterName("tb" + tdl.urlMd5, tb);

            ProgressBar pb = new ProgressBar(); //下载进度
            pb.Width = 435;
            pb.Height = 10;
            pb.Value = 0;
            pb.SetValue(Canvas.TopProperty, 25.0);
            this.RegisterName("pb" + tdl.urlMd5, pb);

            TextBlock tc = new TextBlock(); //下载状态
            tc.Text = "正在下载";
            tc.SetValue(Canvas.RightProperty, 7.0);
            tc.SetValue(Canvas.TopProperty, 15.0);
            // Tag carries the DL so the click handlers can get it back from the sender.
            tc.Tag = tdl;
            this.RegisterName("tc" + tdl.urlMd5, tc);

            Canvas c = new Canvas()
            {
                Height = 40,
                Margin = new Thickness(0, 0, 0, 10)
            };
            c.Children.Add(tb);
            c.Children.Add(pb);
            c.Children.Add(tc);
            this.RegisterName("ca" + tdl.urlMd5, c);
            sp.Children.Add(c);

            // Keeping the controls on the DL lets the worker and the timer reach them and their
            // Dispatcher without name lookups.
            tdl.tbobj = tb;
            tdl.tcobj = tc;
            tdl.pbobj = pb;

            try
            {
                //开启线程(传入下载文件的地址,文件命名,下载进度条对象)
                Thread curThread = new Thread(new ParameterizedThreadStart(DownloadFile));
                // Set before Start so DownFailed and UpdateSpeed can find the thread to abort or
                // test.
                tdl.thread = curThread;
                curThread.Start(tdl);

            }
            catch (Exception e)
            {
                tc.Tag = tdl;
                // Called directly here, without going through the Dispatcher, since this code
                // already adds to sp.
                DownFailed(tdl);
                ComFunc.ErrLog(e);
            }
        }

        //多线程处理的方法
        private void DownloadFile(object mydl)
        {
            DL dl = (DL)mydl;

            HttpWebRequest httpRequest = null;
            WebResponse httpResponse = null;
            Stream rStream = null;
            byte[] buff;
            long totalSize = 0;
            try
            {

                httpRequest = WebRequest.Create(dl.url) as HttpWebRequest;
                httpResponse = httpRequest.GetResponse();
                // ContentLength is -1 when the server sends no length; the local copy drives the
                // read loop.
                dl.totalsize = httpResponse.ContentLength;
                totalSize = httpResponse.ContentLength;
                buff = new byte[5000]; //缓冲区，每次最多读 5000 字节
                rStream = httpResponse.GetResponseStream();
            }
            catch (Exception e)
            {
                if (httpRequest != null)
                {
                    httpRequest.Abort();
                }
                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
                ComFunc.ErrLog(e);
                dl.tcobj.Dispatcher.Invoke(new StatusUpdater(DownFailed), dl); //DownFailed 会中止本线程，放在最后
                return;
            }

            dl.loadsize = 0;
            // Fires at once and then every 500 ms, passing dl to SpeedTimer; from here on, failure
            // paths rely on DownFailed to dispose it.
            Timer timer = new Timer(SpeedTimer, dl, 0, 500);
            dl.timer = timer;

            if (ComFunc.GetAppDLDir() == "")
            {
                httpResponse.Close();
                dl.tcobj.Dispatcher.Invoke(new StatusUpdater(DownFailed), dl);
                return;
            }
            string dlDir = ComFunc.GetAppDLDir();
            string savefilename = dlDir + "/" + dl.filename; //保存文件名
            FileStream fStr = null;
            try
            {
                // Rejects a filename such as "..\x" that resolves outside the download directory;
                // the throw goes to the general catch and marks the download failed.
                if (!IsInsideDir(dlDir, savefilename))
                {
                    throw new IOException("Invalid file name: " + dl.filename);
                }
                fStr = new FileStream(savefilename, FileMode.Create);
                rStream.ReadTimeout = 60 * 1000;
                // A length of 0 skips reading. Any other length reads until Read returns 0, e.g.
                // 12000 bytes arrive as 5000, 5000, 2000, then 0.
                while (totalSize != 0) //没有长度(-1)时读到结尾
                {
                    int size = rStream.Read(buff, 0, buff.Length); //从响应体取出数据进行写入
                    fStr.Write(buff, 0, size); //先写再计数
                    // speed gathers bytes for one timer period; UpdateSpeed reads it and resets
                    // it.
                    dl.speed += size;
                    dl.loadsize += size;
                    if (size == 0)
                    {
                        break;
                    }
                }
                if (totalSize < 0)
                {
                    // With no length the total is known only now; making it equal loadsize lets
                    // UpdateSpeed's completion test pass.
                    dl.totalsize = dl.loadsize;
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                if (httpRequest != null)
                {
                    httpRequest.Abort();
                }
                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
                if (fStr != null)
                {
                    fStr.Close();
                }
                ComFunc.ErrLog(e);
                dl.tcobj.Dispatcher.Invoke(new StatusUpdater(DownFailed), dl); //DownFailed 会中止本线程，放在最后

                return;
            }

            // Normal finish; the thread ends after these closes, which is what UpdateSpeed waits
            // for before showing completion.
            httpRequest.Abort();
            httpResponse.Close();
            rStream.Close();
            fStr.Close();
        }

        private static bool IsInsideDir(string dir, string path)
        {
            // A trailing separator is added so "C:\dl" does not match "C:\dl2\a"; the comparison
            // ignores case.
            string baseDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private void DownFailed(DL dl)
        {
            dl.status = 3;

            if (dl.timer != null)
            {
                dl.timer.Dispose();
            }

            if (dl.thread != null)
            {
                // When reached through Invoke from the worker, this aborts the worker while it
                // waits for the call.
                dl.thread.Abort();
            }

            dl.tcobj.Text = "重新下载";
            dl.tcobj.Cursor = System.Windows.Input.Cursors.Hand;
            dl.tcobj.TextDecorations = new TextDecorationCollection(TextDecorations.Underline);
            dl.tcobj.Foreground = new SolidColorBrush(Colors.Red);
            // Added on each failure; reDownload removes it before restarting.
            dl.tcobj.MouseLeftButtonDown += reDownload;
            dl.tcobj.Tag = dl;
        }
        private void reDownload(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            TextBlock tcobj = (TextBlock)sender;
            tcobj.Text = "正在下载";
            tcobj.Cursor = System.Windows.Input.Cursors.Arrow;
            tcobj.TextDecorations = null;
            // Resets the status text to the grey it uses while downloading.
            Color color = (Color)ColorConverter.ConvertFromString("#777");
            tcobj.Foreground = new SolidColorBrush(color);
            tcobj.MouseLeftButtonDown -= reDownload; //一定要先去掉再重新开始 否则会触发两遍
            DL dl = (DL)tcobj.Tag;
            // Counters restart so the new attempt's speed and progress start from zero.
            dl.speed = dl.totalsize = dl.loadsize = 0;
            dl.status = 1;

            Canvas cobj = (Canvas)this.FindName("ca" + dl.urlMd5);

            // The whole old row is dropped and its names freed so DownFile can build fresh
            // controls under the same names.
            sp.Children.Remove(cobj);

            this.UnregisterName("tb" + dl.urlMd5);
            this.UnregisterName("tc" + dl.urlMd5);
            this.UnregisterName("pb" + dl.urlMd5);
            this.UnregisterName("ca" + dl.urlMd5);
            DownFile(dl);
            e.Handled = true;
        }
        private void SpeedTimer(object data)
        {
            DL dl = (DL)data;
            // Runs on a timer thread, so both updates are marshalled to the UI thread.
            dl.tbobj.Dispatcher.Invoke(new TitleUpdater(UpdateSpeed), dl);
            dl.pbobj.Dispatcher.Invoke(new ProgressUpdater(UpdateProgress), dl);
        }


        private void UpdateSpeed(DL dl)
        {
            TextBlock tbobj = dl.tbobj;
            if (dl.loadsize == dl.totalsize && !dl.thread.IsAlive) //线程写完并关了文件才算完成
            {
                tbobj.Text = dl.title;
                dl.tcobj.Text = "打开安装";
                dl.tcobj.Cursor = System.Windows.Input.Cursors.Hand;
                dl.tcobj.TextDecorations = new TextDecorationCollection(TextDecorations.Underline);
                dl.tcobj.Foreground = new SolidColorBrush(Colors.Blue);
                dl.status = 2;
                dl.tcobj.Tag = dl;
                dl.tcobj.MouseLeftButtonDown += openAppDLDir;
                // The thread has already ended; disposing the timer stops further ticks.
                dl.thread.Abort();
                dl.timer.Dispose();
            }
            else
            {
                // speed covers one 500 ms tick, so doubling gives bytes per second: 51200 bytes in
                // a tick shows 100KB/s.
                tbobj.Text = dl.title + "  " + (dl.speed * 2) / 1024 + "KB/s";
            }
            // Reset so the next tick counts only new bytes.
            dl.speed = 0;
        }

        //打开野兔谷下载目录
        private void openAppDLDir(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBlock tcobj = (TextBlock)sender;
            DL dl = (DL)tcobj.Tag;
            string filename = dl.filename;

            string dir = ComFunc.GetAppDLDir();
            // If the file exists, Explorer opens with it selected; otherwise only the folder
            // opens.
            if (File.Exists(dir + "\\" + filename))
            {
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + dir + "\\" + filename + "\"");
            }
            else
            {
                System.Diagnostics.Process.Start("explorer.exe", "\"" + dir + "\"");
            }

            e.Handled = true;
        }

        private void UpdateProgress(DL dl)
        {
            ProgressBar pbobj = dl.pbobj;
            double pos = dl.loadsize;
            double total = dl.totalsize;
            // For example, 2500 of 10000 bytes gives 25.
            pbobj.Value = total == 0 ? 100 : (pos / total) * 100; //空文件 0/0 会是 NaN
        }

        public static Download GetInstance()
        {
            // Creates the window on first use or after the previous one closed.
            if (staticInstance == null)
            {
                staticInstance = new Download();
            }
            return staticInstance;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cleared so the next GetInstance builds a new window, as a closed WPF window cannot
            // be shown again.
            staticInstance = null;
        }
    }
}
