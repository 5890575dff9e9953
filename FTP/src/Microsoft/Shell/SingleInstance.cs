using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application per user: a later launch hands its command line to the
    /// first instance, over a named pipe, and ends.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static string pipeName;

        /// <summary>
        /// True in the first instance; a later one sends its arguments to the first and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + Environment.UserName;
            pipeName = name + ".Arguments";
            bool firstInstance;
            singleInstanceMutex = new Mutex(true, name, out firstInstance);
            if (firstInstance)
            {
                new Thread(ListenForArguments) { IsBackground = true }.Start();
            }
            else
            {
                SendArguments(Environment.GetCommandLineArgs());
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void SendArguments(IEnumerable<string> args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    pipe.Connect(3000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        foreach (string arg in args)
                            writer.WriteLine(arg);
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
        }

        private static void ListenForArguments()
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    var args = new List<string>();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }
                    var application = Application.Current;
                    if (application != null)
                        application.Dispatcher.BeginInvoke(new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
