using System;
using System.IO;
using System.Threading.Tasks;

namespace RcmxGui.Models
{
    /// <summary>
    /// Simple data logger, used for debugging purposes.  This is not the equivalent of the "order" logging.
    /// This will hold the data log file open for easier data loggin
    /// </summary>
    public class DataLogger
    {
        private StreamWriter logFile;
        private string thisFilePath = string.Empty;

        /// <summary>
        /// Gets a value indicating whether data logging is enabled or disabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Opens the data log file so that it can be logged into
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task StartLogging(string filePath)
        {
            // A second call while the file is open does nothing, even with a different path, so
            // the first path stays in use.
            if (logFile == null)
            {
                // Opens in append mode, so earlier sessions stay in the file above the new session
                // header.
                this.logFile = new StreamWriter(filePath, true);
                await logFile.WriteAsync($"\n\nNew Session ----{DateTime.Now}----\n\n");
            }
        }

        /// <summary>
        /// Writes the current date, time, and data to the data log file
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task Log(string data)
        {
            // Log must follow StartLogging, since logFile is null until then; no newline is added,
            // so callers supply their own.
            await logFile.WriteAsync(DateTime.Now.ToLongTimeString() + ": " + data);
        }

        /// <summary>
        /// Closes the data log file so that it can be opened by others
        /// </summary>
        public void Close()
        {
            if (logFile != null)
            {
                // logFile is reset to null, so StartLogging after Close opens the file again.
                logFile.Close();
                logFile = null;
            }
        }
    }
}
