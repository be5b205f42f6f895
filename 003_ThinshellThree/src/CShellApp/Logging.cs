/*
 * Writes timestamped lines to one log file per day, named from the current date, inside a supplied
 * directory. Each line is written only when its level is at or below the debug level set at
 * construction. The first line that passes this filter also writes a banner with the date and
 * time. AppEntry just stores a display name and a log path in fields it inherits.
 */
using System;
using System.IO;

namespace CShellApp
{
    public class AppEntry : AppItem
    {
        public AppEntry(string displayName, string logPath)
        {
            name = displayName;
            location = logPath;
        }
    }
    public class Logger
    {
        private string logPath;
        private int debug_level;
        private StreamWriter file;
        private bool failedToOpen;
	private bool first;

        public Logger(string logDir, int dbg_level = 1)
        {
	    first = true;
            try
            {
                // A failure to create the directory is ignored here; opening the file later will
                // then fail and set failedToOpen.
                if (!System.IO.Directory.Exists(logDir))
                {
                    System.IO.Directory.CreateDirectory(logDir);
                }
            }
            catch (Exception) { }
            //Log Path should be the supplied Log Direcotry. The Log file would have the date attached
            logPath = logDir + @"\HPEasyShell";
            // Month and day are not zero-padded, so each adds one or two digits to the file name.
            logPath += "-" + DateTime.Today.Month + "-" + DateTime.Today.Day + "-" + DateTime.Today.Year + ".log";
	    debug_level = dbg_level;

            if (debug_level > 0)
            {
                // Level 500 only passes when debug_level is at least 500, so with the default of 1
                // this opens the writer but writes nothing.
                openLogFile("", 500);
            }
        }


        public void Log(string lines, int level = 1)
        {
            openLogFile(lines, level);
        }

        private void openLogFile(string lines, int level)
        {
            try
            {
                if (file == null)
                {
                    // Append mode keeps earlier lines from the same day, and AutoFlush puts each
                    // line on disk as soon as it is written.
                    file = new StreamWriter(logPath, true);
                    file.AutoFlush = true;
                }

		// The banner is written once, by the first call whose level passes the filter, and not by
		// a call the filter drops.
		if (first == true) {
		if (level <= debug_level)
		{
		    file.WriteLine("==================================================================");
		    file.WriteLine("Log on " + DateTime.Today.Month + "-" + DateTime.Today.Day + "-" + DateTime.Today.Year + " at : " + DateTime.Now.ToString("h:mm tt"));
		    file.WriteLine("==================================================================");
		    failedToOpen = false;
		    first = false;
		}
		}

                if (failedToOpen)
                {
                    return;
                }
                if (!failedToOpen)
                {
                    try
                    {
                        //Level Check here.
                        if (level <= debug_level)
                        {
                            file.WriteLine(DateTime.Now.ToString() + ": " + lines);
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) 
            {
                failedToOpen = true;
            }
        }

        ~Logger()
        {
            closeLogfile();
        }

        public void closeLogfile()
        {
            try
            {
                // If no writer was ever opened, for example with debug_level 0 and no Log calls,
                // the exception is swallowed.
                file.Close();
            }
            catch (Exception) { }
        }
    }
}
