using System;
using System.Data.OleDb;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;


namespace FahrasApp
{
    /// <summary>
    /// Shared settings and helpers for the Word add-in installer and updater.
    /// </summary>
    static class Helper
    {
        // Import the SHGetKnownFolderPath function and define constants
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// Forms part of the expiry page name; "1.2" makes AppExpired fetch ExpiryURL +
        /// "ver1.2.htm".
        /// </summary>
        public static string AppVer = "1.2";
        /// <summary>
        /// Must match the module name the add-in installs into Normal.dotm, or DoDeletion removes
        /// nothing.
        /// </summary>
        public static string MacroModuleName = "Al_Fahares_Macros_Module";
        // Define the URL constants
        public static string WebsiteURL = "https://www.word-index-tool.example";
        public static string ReleasesURL = "https://www.word-index-tool.example/releases.html";
        /// <summary>
        /// Keeps its trailing slash, because AppExpired appends the page name directly.
        /// </summary>
        public static string ExpiryURL = "https://www.word-index-tool.example/expiry/";

        /// <summary>
        /// Any failure while listing processes is reported as Word not running.
        /// </summary>
        public static bool IsWordRunning()
        {
            try
            {
                // Process names are given without the .exe extension.
                var wordProcesses = Process.GetProcessesByName("winword");
                return wordProcesses.Length > 0;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Ends every winword process and waits for each to exit, so unsaved documents in them are
        /// lost. A failure on one process does not stop the others.
        /// </summary>
        public static void KillWord()
        {
            // Find all processes named Word
            var wordProcesses = Process.GetProcessesByName("winword");

            foreach (var process in wordProcesses)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                    // Handle exceptions, e.g., access denied for system processes
                    Console.WriteLine($"Error terminating process {process.Id}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Returns the current user's Downloads folder, even when it has been relocated.
        /// Environment.SpecialFolder has no entry for it. Throws if the shell call fails.
        /// </summary>
        public static string GetDownloadsFolderPath()
        {
            // uses the Shell32 com:
            IntPtr pathPtr = IntPtr.Zero;
            try
            {
                // Constant GUID for the Downloads folder
                Guid downloadsGuid = new Guid("374DE290-123F-4565-9164-39C4925E467B");

                // Call the SHGetKnownFolderPath method
                int result = SHGetKnownFolderPath(
                    downloadsGuid,
                    0,  // Normal flags
                    IntPtr.Zero, // User token
                    out pathPtr);

                // Check if the call was successful
                if (result != 0)
                {
                    throw Marshal.GetExceptionForHR(result);
                }

                // Convert the path from an IntPtr to a string
                string downloadsPath = Marshal.PtrToStringUni(pathPtr);

                return downloadsPath;
            }
            finally
            {
                if (pathPtr != IntPtr.Zero)
                {
                    // The shell allocates the path with the COM task allocator, so it is freed
                    // that way, after PtrToStringUni has copied it.
                    Marshal.FreeCoTaskMem(pathPtr);
                }
            }
        }

        /// <summary>
        /// Returns "OK" only for a body of exactly "N". A "Y" or any other body gives "EX", and a
        /// failed download gives "ER".
        /// </summary>
        public static string AppExpired()
        {
            try
            {
                string versionExpiryUrl = ExpiryURL + "ver" + AppVer + ".htm";

                using (WebClient client = new WebClient())
                {
                    string response = client.DownloadString(versionExpiryUrl);

                    // Exact comparison, so a body with a trailing newline or spaces counts as
                    // unrecognized.
                    if (response.Equals("Y"))
                        return "EX"; // The app has expired
                    else if (response.Equals("N"))
                        return "OK"; // The app is still valid
                    else
                        return "EX"; // Incorrect or ambiguous response
                }
            }
            catch (Exception ex)
            {
                // Handle exceptions (like internet connection issues) here
                return "ER"; // Error during execution
            }
        }

        public static void log(string line)
        {
            // Lets pending window messages run so the form stays responsive during long steps.
            Application.DoEvents();
        }

        public static void DeleteLogFile()
        {
            try
            {
                // File.Delete does nothing when the file is absent; other failures are ignored.
                string filePath = GetDownloadsFolderPath() + "\\alfahares_log.txt";
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Word's ribbon customization file for the current user, or an empty string on error.
        /// </summary>
        public static string WordMenuFullPath()
        {
            try
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\AppData\Local\Microsoft\Office\Word.officeUI";
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString());
                return "";
            }
        }

        /// <summary>
        /// Reads InstallPath under HKLM\SOFTWARE\Fahras, trying the 64-bit view, then the 32-bit
        /// view, then the process default. Returns an empty string if none has it. The value must
        /// end with a backslash: "C:\Fahras\" gives "C:\Fahras\Files\".
        /// </summary>
        public static string GetAppFolder()
        {
            try
            {                
                string subKeyPath = @"SOFTWARE\Fahras";
                string valueName = "InstallPath";

                // Open the base key for the 64-bit view
                RegistryKey baseKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using (RegistryKey subKey = baseKey64.OpenSubKey(subKeyPath))
                {
                    if (subKey != null)
                    {
                        object valueData = subKey.GetValue(valueName);
                        if(valueData!=null)
                            return valueData + "Files\\";
                    }
                }

                // Open the base key for the 32-bit view
                RegistryKey baseKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                // 32-bit installers write under WOW6432Node, which this view exposes to a 64-bit
                // process.
                using (RegistryKey subKey = baseKey32.OpenSubKey(subKeyPath))
                {
                    if (subKey != null)
                    {
                        object valueData = subKey.GetValue(valueName);
                        if (valueData != null)
                            return valueData + "Files\\";
                    }
                }

                // If not found in either view, check the default HKLM registry view
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(subKeyPath))
                {
                    if (subKey != null)
                    {
                        object valueData = subKey.GetValue(valueName);
                        if (valueData != null)
                            return valueData + "Files\\";
                    }
                }
                return "";
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString());
                return "";
            }
        }

        /// <summary>
        /// Copies the database to Downloads once and returns the connection string of the first
        /// provider that opens it, Jet before ACE. Returns an empty string if neither opens it.
        /// </summary>
        private static string GetAccessConString()
        {
            try
            {
                // Define the source path and the file name for the Access database
                string sourcePath = GetAppFolder() + "fahras_M.tmp";
                string destPath = GetDownloadsFolderPath() + "\\fahras_M.tmp";

                // An existing copy is kept, so changes made through ExecSQL persist between runs.
                if (!File.Exists(destPath))
                    File.Copy(sourcePath, destPath);

                // Connection string for .mdb (Microsoft Jet)
                string conStrMdb = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + destPath + ";Persist Security Info=False;";
                // Connection string for .accdb (Microsoft ACE)
                string conStrAccdb = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + destPath + ";Persist Security Info=False;";

                // Try to connect using the .mdb connection string
                using (OleDbConnection con = new OleDbConnection(conStrMdb))
                {
                    try
                    {
                        // Jet 4.0 cannot open .accdb files and is unavailable to 64-bit processes,
                        // so the ACE attempt follows.
                        con.Open();
                        return conStrMdb;
                    }
                    catch
                    {
                        // Ignore the exception, as we'll try the next connection string
                    }
                }

                // Try to connect using the .accdb connection string
                using (OleDbConnection con = new OleDbConnection(conStrAccdb))
                {
                    try
                    {
                        con.Open();
                        return conStrAccdb;
                    }
                    catch
                    {
                        // If this also fails, both connection strings are invalid
                    }
                }

                return ""; // error connecting to the database
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString());
                return ""; // error connecting to the database
            }
        }

        /// <summary>
        /// Runs a statement against the local copy; any error, including an empty connection
        /// string, is shown in a message box.
        /// </summary>
        public static void ExecSQL(string SQL)
        {
            string conStr = GetAccessConString();

            // Create a connection object
            using (OleDbConnection connection = new OleDbConnection(conStr))
            {
                try
                {
                    connection.Open();

                    OleDbCommand command = new OleDbCommand(SQL, connection);
                    command.ExecuteNonQuery();
                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.ToString());
                }
            }
        }

        /// <summary>
        /// Returns an open reader over the local copy, or null on any failure, including when no
        /// provider could open the database. Closing the reader closes its connection.
        /// </summary>
        public static OleDbDataReader GetReader(string SQL)
        {
            string conStr = GetAccessConString();

            // Create a connection object
            OleDbConnection connection = new OleDbConnection(conStr);
            OleDbDataReader dataReader = null;
            try
            {
                connection.Open();

                OleDbCommand command = new OleDbCommand(SQL, connection);
                dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ee)
            {
                connection.Dispose();
                return null;
            }
            return dataReader;
        }

    }
}
