using System;
using Elronia.Interfaces;
using Xamarin.Forms;

namespace Elronia.Managers
{
    /// <summary>
    /// The application log. Every line goes to the console; when logging is switched on in
    /// Settings it is also appended, with its time, to the log file in the app's data folder,
    /// which SettingsPage shows and removes again on logout.
    /// </summary>
    public class LogManager
    {
        static LogManager _instance = new LogManager();

        public static LogManager Instance { get { return _instance; } }

        /// <summary>
        /// IFileIO.Write logs its own failures through Log, so a failing write must not start
        /// another write on the same thread.
        /// </summary>
        [ThreadStatic]
        static bool _isWritingToFile;


        private LogManager()
        {
        }

        /// <summary>
        /// Name of the log file inside the app's data folder.
        /// </summary>
        public string LogFileName { get { return "Elronia.log"; } }

        /// <summary>
        /// Full path of the log file, or an empty string when the platform cannot give one.
        /// </summary>
        public string LogFilePath
        {
            get
            {
                try
                {
                    var fileIO = DependencyService.Get<IFileIO>();
                    if (fileIO != null)
                    {
                        return fileIO.GetLogFilePath() ?? string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LogManager - LogFilePath ERROR: " + ex.Message);
                }
                return string.Empty;
            }
        }

        public void Log(string message)
        {
            string line = string.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}] {1}", DateTime.Now, message);

            Console.WriteLine(line);

            if (_isWritingToFile)
            {
                return;
            }

            try
            {
                _isWritingToFile = true;

                if (Helpers.Settings.EnableLoggingSetting)
                {
                    DependencyService.Get<IFileIO>()?.Write(LogFileName, line + "\n");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("LogManager - Log ERROR: " + ex.Message);
            }
            finally
            {
                _isWritingToFile = false;
            }
        }

        /// <summary>
        /// Removes the log file. Returns whether it is gone.
        /// </summary>
        public bool DeleteLogFile()
        {
            try
            {
                var fileIO = DependencyService.Get<IFileIO>();
                if (fileIO != null)
                {
                    return fileIO.DeleteLogFile(LogFileName);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("LogManager - DeleteLogFile ERROR: " + ex.Message);
            }
            return false;
        }
    }
}
