// 替代微软的 WPF 单实例帮助类 Microsoft.Shell.SingleInstance：它不在任何 NuGet 包里，
// 这里按 App.xaml.cs 的调用写了一个能用的小实现。第一个实例持有命名互斥体并在命名管道上收听，
// 后启动的实例把自己的命令行发给它后退出。
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        static Mutex singleInstanceMutex;
        static NamedPipeServerStream server;

        /// <summary>
        /// 第一个实例返回 true 并开始收听；否则把命令行交给第一个实例，返回 false
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + "_" + Environment.UserName;
            bool first;
            singleInstanceMutex = new Mutex(true, name, out first);
            if (first)
            {
                Thread listener = new Thread(Listen);
                listener.IsBackground = true;
                listener.Start(name);
                return true;
            }

            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    client.Connect(5000);
                    StreamWriter writer = new StreamWriter(client);
                    foreach (string arg in Environment.GetCommandLineArgs())
                    {
                        writer.WriteLine(arg);
                    }
                    writer.Flush();
                }
            }
            catch (Exception)
            {
                //第一个实例没有应答，这个实例照样退出
            }
            return false;
        }

        //每收到一个实例的命令行，就在界面线程上交给程序
        static void Listen(object name)
        {
            try
            {
                while (true)
                {
                    List<string> args = new List<string>();
                    server = new NamedPipeServerStream((string)name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    using (server)
                    {
                        server.WaitForConnection();
                        StreamReader reader = new StreamReader(server);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }
                    TApplication app = (TApplication)Application.Current;
                    app.Dispatcher.BeginInvoke(new Func<IList<string>, bool>(app.SignalExternalCommandLineArgs), args);
                }
            }
            catch (Exception)
            {
                //Cleanup 关掉管道后收听结束
            }
        }

        /// <summary>
        /// 放开互斥体，停止收听
        /// </summary>
        public static void Cleanup()
        {
            if (server != null)
            {
                server.Dispose();
            }
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }
    }
}
