using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace TeamsWizard
{
    /// <summary>
    /// Tells the first running instance of the program from later ones, per user. The first one
    /// listens on a named pipe, which reaches across processes on Windows and under Mono; a later
    /// one finds that pipe, connects and hands its command-line arguments over.
    /// </summary>
    public class SingleInstance
    {
        private readonly string pPipeName;
        private NamedPipeClientStream pClient;
        private NamedPipeServerStream pServer;

        public event EventHandler<GenericEventArgs<string>> ArgumentsReceived;

        public SingleInstance(string name)
        {
            pPipeName = name + "." + Environment.UserName;
            try
            {
                pClient = new NamedPipeClientStream(".", pPipeName, PipeDirection.Out);
                pClient.Connect(200);
                return;
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                // no first instance is listening
                pClient.Dispose();
                pClient = null;
            }
            pServer = new NamedPipeServerStream(pPipeName, PipeDirection.In, 1);
            IsFirstInstance = true;
            Thread listener = new Thread(Listen);
            listener.IsBackground = true;
            listener.Start();
        }

        public bool IsFirstInstance { get; private set; }

        /// <summary>
        /// Called in a later instance: hands the arguments, joined by spaces, to the first one.
        /// </summary>
        public void SendArguments(string[] args)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(pClient))
                {
                    writer.Write(string.Join(" ", args));
                }
            }
            catch (Exception ex)
            {
                Logger.Log("SingleInstance: " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs in the first instance: takes one later instance at a time and raises
        /// ArgumentsReceived when it brought arguments.
        /// </summary>
        private void Listen()
        {
            while (true)
            {
                try
                {
                    pServer.WaitForConnection();
                    string arguments = new StreamReader(pServer).ReadToEnd();
                    pServer.Disconnect();
                    if (arguments != string.Empty)
                    {
                        ArgumentsReceived?.Invoke(this, new GenericEventArgs<string>(arguments));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("SingleInstance: " + ex.ToString());
                }
            }
        }
    }
}
