/*
 * Turns the typed address into a download task and hands it to the single download window, which
 * is shown and brought forward even when that address is already listed there.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace loginbg
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        //把输入的地址交给下载窗口
        private void downBtn_Click(object sender, RoutedEventArgs e)
        {
            string url = urlBox.Text.Trim();
            if (url == "")
            {
                MessageBox.Show("请输入下载地址");
                return;
            }

            DL dl = new DL();
            dl.url = url;
            dl.filename = url.Substring(url.LastIndexOf('/') + 1);
            dl.title = dl.filename;
            using (MD5 md5 = MD5.Create())
            {
                // The hash becomes 32 lowercase hex digits without dashes, usable in a control
                // name.
                dl.urlMd5 = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "").ToLower();
            }
            dl.status = 1;

            Download down = Download.GetInstance();
            down.Show();
            down.Activate();
            if (down.FindName("ca" + dl.urlMd5) == null) //同一地址还在列表里时不再注册第二遍
            {
                down.DownFile(dl);
            }
        }
    }
}
