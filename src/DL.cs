using System.Threading;
using System.Windows.Controls;

namespace loginbg
{
    /// <summary>
    /// 一个下载任务
    /// </summary>
    public class DL
    {
        public string title; //资源名称
        public string url; //下载地址
        public string filename; //保存的文件名
        /// <summary>
        /// Hex of the MD5 of the UTF-8 url: 32 lowercase characters. With the "ca" prefix it is the
        /// name FindName looks up.
        /// </summary>
        public string urlMd5; //下载地址的MD5，用来给控件命名

        public TextBlock tbobj; //资源名称和速度
        public TextBlock tcobj; //下载状态
        public ProgressBar pbobj; //下载进度
        public Thread thread; //下载线程
        public Timer timer; //每半秒刷新速度和进度

        public long totalsize; //文件大小，服务器没给长度时为 -1，下完再填上
        public long loadsize; //已下载大小
        public long speed; //半秒内下载的字节数
        public int status; //1 正在下载 2 下载完成 3 下载失败
    }
}
