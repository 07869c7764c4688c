/*
 * Implementations of AMOS.IAMOSMessagesHandler that route AMOS output text to Trace, the console,
 * a shared log file, or nowhere. A handler is chosen by picking the class; each one either
 * forwards the text or drops it. RegressionInfo carries tolerance and iteration limits into a
 * regression call and its results back out.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    internal class AosTraceMsgHandler : AMOS.IAMOSMessagesHandler
    {
        public void FlushOutputDevice()
        {
            System.Diagnostics.Trace.Flush();
        }
        public void WriteToOutputDevice(string s)
        {
            System.Diagnostics.Trace.Write(s);
        }
    };

    internal class AosDebugMsgHandler : AMOS.IAMOSMessagesHandler
    {
        public void FlushOutputDevice()
        {
        }
        public void WriteToOutputDevice(string s)
        {
        }
    };

    internal class AosFileMsgHandler : AMOS.IAMOSMessagesHandler
    {
        /// <summary>
        /// Static, so every AosFileMsgHandler shares one file: the first constructor that opens a
        /// stream wins, and later names are ignored. If opening fails, writer stays null and writes
        /// and flushes do nothing.
        /// </summary>
        static System.IO.StreamWriter writer;
        public AosFileMsgHandler()
        {
            if (writer == null)
            {
                try
                {
                    // A relative name, so the file lands in the process's current working
                    // directory.
                    writer = new System.IO.StreamWriter("shifting.log");
                }
                catch (System.Exception)
                {
                }
            }
        }

        public AosFileMsgHandler(string fileName)
        {
            if (writer == null)
            {
                try
                {
                    writer = new System.IO.StreamWriter(fileName);
                }
                catch (System.Exception)
                {
                }
            }
        }
        public void FlushOutputDevice()
        {
            if (writer != null)
                writer.Flush();
        }
        public void WriteToOutputDevice(string s)
        {
            if (writer != null)
            {
                // CRLF is first reduced to LF so the second Replace cannot produce CR CR LF. For
                // example, "a\r\nb\n" becomes "a\r\nb\r\n".
                if (s.IndexOf("\n") >= 0)
                {
                    s = s.Replace("\r\n", "\n");
                    s = s.Replace("\n", "\r\n");
                }
                writer.Write(s);
            }
        }
    };

    internal class AosConsoleMsgHandler : AMOS.IAMOSMessagesHandler
    {
        public void FlushOutputDevice()
        {
        }
        public void WriteToOutputDevice(string s)
        {
            System.Console.Write(s);
        }
    };

    internal class AosNullMsgHandler : AMOS.IAMOSMessagesHandler
    {
        public void FlushOutputDevice()
        {
        }
        public void WriteToOutputDevice(string s)
        {
        }
    };

    /** 
        Structure to send in to Regression methods and to get
        back any other regression diagnostic info besides regressed parms.
    **/
    public class RegressionInfo
    {
        public double regTol;
        public int regMaxIter;
        public double residual;
        public int statusFlag;
        public string statusText;
        public int numberIter;
    }
};
