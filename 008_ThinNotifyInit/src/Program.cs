/*
 * Launches the programs registered to run at sign-in: it reads the Windows Run keys under HKLM and
 * HKCU, then the common and per-user Startup folders, and starts each entry as a new process. Main
 * picks the key paths, adding the Wow6432Node copies on a 64-bit OS. Each reader method turns an
 * entry into a program path and an argument string through parseValue, then starts it without a
 * console window. Every failure is swallowed, so a bad entry or a missing key skips only that
 * entry or that key, and the remaining sources are still read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace ThinNotifyInit
{
    internal class Program
    {
        /// <summary>
        /// Order is fixed: machine-wide keys, then per-user keys, then the Startup folders, so
        /// entries are launched in that order.
        /// </summary>
        static void Main(string[] args)
        {
            // On a 64-bit OS both the Wow6432Node path and the native path are read, so both sets
            // of Run entries are launched.
            if (Environment.Is64BitOperatingSystem)
            {
                HKLMProcessStart(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");            //HKLM
                HKLMProcessStart(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");                         //HKLM
                HKCUProcessStart(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");            //HKCU
                HKCUProcessStart(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");                         //HKCU
                STARTUPProcessStart();
            }
            else
            {
                HKLMProcessStart(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");                         //HKLM
                HKCUProcessStart(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");                         //HKCU
                STARTUPProcessStart();
            }
        }

        /// <summary>
        /// Starts every value under the given HKLM subkey; the outer catch covers a key that cannot
        /// be opened, the inner one a single bad value.
        /// </summary>
        private static void HKLMProcessStart(string path)
        {
            try
            {
                //Process Start
                System.Diagnostics.Process p;

                //HKLM
                Microsoft.Win32.RegistryKey rkLM = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);

                // OpenSubKey returns null for a missing key, so this throws and the outer catch
                // ends the method with nothing started.
                string[] listLM = rkLM.GetValueNames();

                foreach (var item in listLM)
                {
                    try
                    {
                        //Parse
                        string rtemp = (string)rkLM.GetValue(item, "");
                        // A value that is not a string fails the cast above, and an empty string
                        // fails parseValue; either way the inner catch skips only this entry.
                        List<string> lt_temp = parseValue(rtemp);

                        //Start
                        p = new System.Diagnostics.Process();
                        //Process Start
                        if (lt_temp.Count > 0)
                        {
                            //program
                            p.StartInfo.FileName = lt_temp[0];

                            //parameter
                            if (lt_temp.Count > 1)
                            {
                                // The second list element already holds all arguments joined by
                                // single spaces.
                                p.StartInfo.Arguments = lt_temp[1];
                            }

                            //ConsoleWindow
                            p.StartInfo.CreateNoWindow = true;

                            //WorkingDirectory
                            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(lt_temp[0]);

                            // The working directory is the folder of the executable, so programs
                            // that load files by relative path find them.
                            p.Start();
                        }
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Same steps as HKLMProcessStart, but reads the subkey from the current user's hive.
        /// </summary>
        private static void HKCUProcessStart(string path)
        {
            try
            {
                //Process Start
                System.Diagnostics.Process p;

                //HKCU
                Microsoft.Win32.RegistryKey rkCU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path);

                string[] listCU = rkCU.GetValueNames();

                foreach (var item in listCU)
                {
                    try
                    {
                        //Parse
                        string rtemp = (string)rkCU.GetValue(item, "");
                        List<string> lt_temp = parseValue(rtemp);

                        //Start
                        p = new System.Diagnostics.Process();
                        //Process Start
                        if (lt_temp.Count > 0)
                        {
                            //program
                            p.StartInfo.FileName = lt_temp[0];

                            //parameter
                            if (lt_temp.Count > 1)
                            {
                                p.StartInfo.Arguments = lt_temp[1];
                            }

                            //ConsoleWindow
                            p.StartInfo.CreateNoWindow = true;

                            //WorkingDirectory
                            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(lt_temp[0]);

                            p.Start();
                        }
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Treats each file path in the two Startup folders as a command line and launches it.
        /// </summary>
        private static void STARTUPProcessStart()
        {
            try
            {
                //Process Start
                System.Diagnostics.Process p;

                string sp_lm = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartup);            //COMMON STARTUP

                string sp_cu = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);                 //CURRENT PROFILE STARTUP

                // Common startup files come first, then the current user's; Directory.GetFiles
                // does not look into subfolders.
                var files = Directory.GetFiles(sp_lm).ToList();

                files.AddRange(Directory.GetFiles(sp_cu));

                foreach (var file_temp in files)
                {
                    try
                    {
                        //Parse
                        List<string> lt_temp = parseValue(file_temp);

                        //Start
                        p = new System.Diagnostics.Process();
                        //Process Start
                        if (lt_temp.Count > 0)
                        {
                            //program
                            p.StartInfo.FileName = lt_temp[0];

                            //parameter
                            if (lt_temp.Count > 1)
                            {
                                p.StartInfo.Arguments = lt_temp[1];
                            }

                            //ConsoleWindow
                            p.StartInfo.CreateNoWindow = true;

                            //WorkingDirectory
                            p.StartInfo.WorkingDirectory = sp_lm;

                            // Files from both folders run with the common Startup folder as
                            // working directory, as set just above.
                            p.Start();
                        }
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Splits a command line into at most two items: the program path, then all arguments
        /// joined by single spaces. An empty list means no program was found.
        /// </summary>
        private static List<string> parseValue(string value)
        {
            List<string> result = new List<string>();

            //cnt
            int cnt = 0;

            int move_idx = 0;

            bool flg = false;

            //It becomes differing in the start of " or in the end of an execute file around value.
            //1."Program Pass" -arg
            //2.Progrm Pass -arg

            //""
            if (value[0] == '"')
            {
                // Quoted form: the path is the text between the first two quotes. For
                // "\"C:\\A\\b.exe\" -x  -y" this gives C:\A\b.exe and leaves move_idx at the
                // closing quote.
                int idx = value.IndexOf('"', 1);
                result.Add(value.Substring(1, idx - 1));
                move_idx = idx;
                cnt++;
                flg = true;
            }
            else
            {
                //End of EXE
                int idx = 0;

                // Unquoted form: the last ".exe" wins, then ".EXE", then ".lnk"; mixed case such
                // as ".Exe" is not matched, and a match at index 0 is treated as none.
                if (value.LastIndexOf(".exe") > 0)
                {
                    idx = value.LastIndexOf(".exe");
                }
                else if (value.LastIndexOf(".EXE") > 0)
                {
                    idx = value.LastIndexOf(".EXE");
                }
                else if (value.LastIndexOf(".lnk") > 0)
                {
                    idx = value.LastIndexOf(".lnk");
                }

                // For "C:\Tools\app.exe /s", idx is 12, so the path is the first 16 characters and
                // the arguments start at index 16.
                if (idx > 0)
                {
                    move_idx = idx + 4;
                    result.Add(value.Substring(0, idx + 4));
                    cnt++;
                    flg = true;
                }
            }

            //Parameter
            if (flg)
            {
                // In the quoted form this remainder still begins with the closing quote; the
                // filter below drops it as a lone token.
                string subValue = value.Substring(move_idx).Trim();

                // Trailing NUL characters, which registry strings can carry, are stripped so they
                // do not end up in the argument string.
                string subValueT = subValue.Trim('\0');

                //Parameter Parse space

                //Parameter
                string[] parameters = subValueT.Split(' ');

                //Regist
                StringBuilder sb = new StringBuilder();

                // Splitting on single spaces yields empty tokens for runs of spaces; skipping them
                // collapses "-x  -y" to "-x -y".
                for (int j = 0; j < parameters.Length; j++)
                {
                    if (parameters[j] != "" && parameters[j] != " " && parameters[j] != "\"")
                    {
                        sb.Append(parameters[j] + " ");
                        cnt++;

                    }
                }

                if (sb.Length > 0)
                {
                    // Arguments are added only if at least one token survived, so a bare program
                    // gives a one-item list.
                    result.Add(sb.ToString().Trim());
                }
            }

            return result;
        }
    }
}
