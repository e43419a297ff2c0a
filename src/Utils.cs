using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace EvnoVel
{
    using ICSharpCode.SharpZipLib.Zip;

    /// <summary>
    /// Static helpers. Registry state is read and written through a new RegistryHelper on each
    /// call, so no registry value is held in memory here.
    /// </summary>
    public static class Utils
    {
       
        /// <summary>
        /// One shared instance, so rapid calls do not repeat a time-based seed. It is used only
        /// under SyncLock.
        /// </summary>
        private static Random _random = new Random();

        /// <summary>
        /// Checks to see if the user has recently switched, if so update the registry settings for the log file
        /// </summary>
        public static void CheckUser()
        {
            string curUser = SystemInformation.UserName;

            RegistryHelper rh = new RegistryHelper();

            string lastUser = rh.Read("LastUser");
            if (curUser != lastUser)
            {
                // When no user is stored, this fixed literal is the text replaced in the log path,
                // for example on the first run against Constant.InitLogFile.
                if(string.IsNullOrEmpty(lastUser))
                    lastUser = "Last-Norroro-User";

                string lastLogFile = rh.Read("LogFile");
                if (string.IsNullOrEmpty(lastLogFile)) lastLogFile = Constant.InitLogFile;

                // Replace changes every occurrence of the old user name in the path, not only the
                // file name part.
                string newLogFile = lastLogFile.Replace(lastUser, curUser);

                // The log4net config is rewritten before the registry is updated. If that throws,
                // the stored user stays the old one and the switch is tried again on the next
                // call.
                SetLogFile(lastLogFile, newLogFile);

                rh.Save("LogFile", newLogFile);
                rh.Save("LastUser", curUser);
            }
        }

        /// <summary>
        /// Gets the specified logfile from the registry. This is to work around making each user's log file unique
        /// </summary>
        /// <returns></returns>
        public static string GetLogFile()
        {
            RegistryHelper rh = new RegistryHelper();

            return rh.Read("LogFile");
        }

        /// <summary>
        /// Used to encode a string.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string UrlEncode(string s)
        {
            // Spaces become '+' and reserved characters become %-escapes.
            return HttpUtility.UrlEncode(s);
        }

        /// <summary>
        /// Checks to see if a string is a date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool IsDate(string date)
        {
            try
            {
                // Parsing uses the current culture. Null returns false through the caught
                // exception.
                DateTime.Parse(date);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks to see if a string is numeric
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static bool IsNumeric(string number)
        {
            try
            {
                // Only whole numbers in Int32 range pass. "2147483648", "1.5" and null all return
                // false.
                int.Parse(number);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Trims the url down to everything before the question mark
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string TrimUrl(string url)
        {
            int index = url.IndexOf('?');
            string result;

            // A '?' at index 0 is not treated as a query start, so "?a=1" comes back unchanged.
            // "page?a=1" gives "page".
            if (index > 0)
            {
                result = url.Substring(0, index);
            }
            else
            {
                result = url;
            }

            return result;
        }

        /// <summary>
        /// Appends a request type parameter to the url.
        /// </summary>
        /// <param name="requestType"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string AppendRequestTypeInURL(string requestType,string url)
        {
            // "p" with "Save" gives "p?RequestType=Save", and "p?a=1" gives
            // "p?a=1&RequestType=Save". requestType is appended unencoded.
            if(url.IndexOf("?") > 0)
            {
                url += "&";
            }
            else
            {
                url += "?";
            }

            url += "RequestType=" + requestType; 

            return url;
        }

        /// <summary>
        /// Gets the config section from the registry
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetConfigSection(string name)
        {
            RegistryHelper rh = new RegistryHelper();

            string xml = rh.Read("ConfigXml");
            // Once the registry copy is saved it takes precedence. The name argument only seeds it
            // from the CyviFen.dll config, so later calls return the cached XML whatever name is
            // passed.
            if (string.IsNullOrEmpty(xml))
            {
                xml = ConfigurationManager.OpenExeConfiguration(GetAppPath() + "CyviFen.dll").Sections[name].SectionInformation.GetRawXml();
                rh.Save("ConfigXml", xml);
            }

            return xml;
        }

        /// <summary>
        /// Saves the config setttings xml onto the registry
        /// </summary>
        /// <param name="xml">Xml to save</param>
        public static void SetConfigSection(string xml)
        {
            RegistryHelper rh = new RegistryHelper();
            rh.Save("ConfigXml", xml);
        }

        /// <summary>
        /// Updates the logger settings in the config file from an old log file to a new log file
        /// </summary>
        /// <param name="lastFile">The existing file name</param>
        /// <param name="newFile">The new file name</param>
        public static void SetLogFile(string lastFile, string newFile)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(GetAppPath() + "CyviFen.dll");
            string xml = config.Sections["log4net"].SectionInformation.GetRawXml();

            // This is a plain text replace over the whole log4net section. Every occurrence of
            // lastFile changes, and nothing changes if it is absent.
            config.Sections["log4net"].SectionInformation.SetRawXml(xml.Replace(lastFile, newFile));
            config.Save();
        }

        /// <summary>
        /// Gets the application path
        /// </summary>
        /// <returns></returns>
        public static string GetAppPath()
        {
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            // Guarantees a trailing separator so a file name can be appended: C:\App becomes
            // C:\App/.
            if (!(path.EndsWith("\\") || path.EndsWith("/"))) path = path + "/";

            return path;
        }

        /// <summary>
        /// Gets the recurring item end date from the config based off of the start date
        /// </summary>
        /// <param name="startDate">The specified start date</param>
        /// <returns></returns>
        public static DateTime GetRecurringEndDate(DateTime startDate)
        {
            string unit = AIFOManager.GetAttribute(ConfigKey.CalRecurringItemUploadUnit);

            DateTime endDate = DateTime.Now;

            try
            {
                int interval = GetIntervalAttribute(ConfigKey.CalRecurringItemUploadInterval, 1);
                // Unit "0" is days, "1" weeks and "2" months. Any other unit, or a failure reading
                // the interval, gives one month. Interval is at least 1, so unit "1" with interval
                // 2 gives start plus 14 days.
                switch (unit)
                {
                    case "0":
                        endDate = startDate.AddDays(interval);
                        break;
                    case "1":
                        endDate = startDate.AddDays(interval * 7);
                        break;
                    case "2":
                        // AddMonths clamps to the last day of a shorter month.
                        endDate = startDate.AddMonths(interval);
                        break;
                    default:
                        endDate = startDate.AddMonths(1);
                        break;
                }
            }
            catch (Exception)
            {
                endDate = startDate.AddMonths(1);
            }

            return endDate;
            
        }

        /// <summary>
        /// Gets the calendar import refresh end date from the config based off of the start date
        /// </summary>
        /// <param name="startDate">The specified start date</param>
        /// <returns></returns>
        public static DateTime GetCalendarImportEndDate(DateTime startDate)
        {
            DateTime endDate;
            int interval = GetIntervalAttribute(ConfigKey.CalRefreshForw, 1);
            // Values 1 to 3 mean (value + 1) weeks ahead: 1 gives 14 days and 3 gives 28. Values
            // 4, 5 and 6 mean 2 months, 6 months and one year. Values above 6 fall to the default
            // formula, so 7 gives 56 days.
            switch (interval)
            {
                case 4:
                    endDate = startDate.AddMonths(2);
                    break;
                case 5:
                    endDate = startDate.AddMonths(6);
                    break;
                case 6:
                    endDate = startDate.AddYears(1);
                    break;
                default:
                    endDate = startDate.AddDays(7 + interval * 7);
                    break;
            }

            return endDate;
        }

        /// <summary>
        /// Gets the calendar import refresh start date from the config based off of the start date.
        /// </summary>
        /// <param name="startDate">The specified start date</param>
        /// <returns></returns>
        public static DateTime GetCalendarImportStartDate(DateTime startDate)
        {
            int interval = GetIntervalAttribute(ConfigKey.CalRefreshBack, 0);

            // Goes back interval weeks. Interval is at least 0, so 0 keeps startDate and 2 gives
            // 14 days earlier.
            return startDate.AddDays(-interval * 7);
        }

        /// <summary>
        /// Shows a message box with Hand, Information or Warning icon
        /// </summary>
        /// <param name="message"></param>
        /// <param name="iconType"></param>
        public static void ShowMessage(string message, IconType iconType)
        {
            // Any other IconType shows nothing.
            if (iconType == IconType.Icon_Error)
                MessageBox.Show(message, Constant.AifoMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            else if (iconType == IconType.Icon_Info)
                MessageBox.Show(message, Constant.AifoMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            else if (iconType == IconType.Icon_Warning)
                MessageBox.Show(message, Constant.AifoMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Shows a message box with Hand, Information or Warning icon
        /// </summary>
        /// <param name="message"></param>
        /// <param name="iconType"></param>
        public static void ShowMessage(string message, IconType iconType, string caption)
        {
            if (iconType == IconType.Icon_Error)
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            else if (iconType == IconType.Icon_Info)
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            else if (iconType == IconType.Icon_Warning)
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Show message box with question icon.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="buttonType"></param>
        public static DialogResult ShowQuestion(string message, ButtonType buttonType)
        {
            if (buttonType == ButtonType.Button_Ok_Cancel)
            {
                return MessageBox.Show(message, Constant.AifoMsgTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            }
            else if (buttonType == ButtonType.Button_Yes_No)
            {
                return MessageBox.Show(message, Constant.AifoMsgTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            // Other button types show no box and return None.
            return DialogResult.None;
        }

        /// <summary>
        /// Set the date and time when the addin will run Sync Calendar next time.
        /// </summary>
        public static void SetNextApptImportDate()
        {
            string lastImportDate = AIFOManager.GetAttribute(ConfigKey.CalLastImportDate);
            DateTime lastImportTime;
            if (!IsDate(lastImportDate))
            {
                // Parsing the long time string gives today's date at the current time, to whole
                // seconds.
                lastImportTime = DateTime.Parse(DateTime.Now.ToLongTimeString());
            }
            else
            {
                lastImportTime = DateTime.Parse(lastImportDate);
            }

            string updateInterval = AIFOManager.GetAttribute(ConfigKey.CalUpdateInterval);
            // A blank interval means 1. A non-blank, non-numeric value makes Double.Parse throw
            // FormatException.
            if (string.IsNullOrWhiteSpace(updateInterval))
                updateInterval = "1";

            string unit = AIFOManager.GetAttribute(ConfigKey.CalUpdateUnit);
            // Unit "0" is minutes, "1" hours, "2" days and "3" weeks. TimerInterval is in
            // milliseconds: interval "2" with unit "1" gives two hours later and 7,200,000 ms.
            switch (unit)
            {
                case "0":
                    AIFOManager.DateNextApptImportDate = lastImportTime.AddMinutes(Double.Parse(updateInterval));
                    AIFOManager.TimerInterval = Double.Parse(updateInterval) * 60 * 1000;
                    break;
                case "1":
                    AIFOManager.DateNextApptImportDate = lastImportTime.AddHours(Double.Parse(updateInterval));
                    AIFOManager.TimerInterval = Double.Parse(updateInterval) * 3600 * 1000;
                    break;
                case "2":
                    AIFOManager.DateNextApptImportDate = lastImportTime.AddDays(Double.Parse(updateInterval));
                    AIFOManager.TimerInterval = Double.Parse(updateInterval) * 24 * 3600 * 1000;
                    break;
                case "3":
                    AIFOManager.DateNextApptImportDate = lastImportTime.AddDays(Double.Parse(updateInterval) * 7);
                    AIFOManager.TimerInterval = Double.Parse(updateInterval) * 7 * 24 * 3600 * 1000;
                    break;
                default:
                    // With an unknown unit the next date is one day on, and TimerInterval is left
                    // as it was.
                    AIFOManager.DateNextApptImportDate = lastImportTime.AddDays(1);
                    break;
            }
        }

        /// <summary>
        /// Returns a string based on the folder name that is appended to the root.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static string GetDirectory(string folder)
        {
            string dir = Path.GetTempPath();

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // GetTempPath ends with a separator, so this yields TEMP\Norroro\folder with no
            // trailing separator. CreateDirectory also creates a missing Norroro level.
            dir = dir + "Norroro\\" + folder;

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            return dir;
        }

        /// <summary>
        /// Returns the file extension from the full file name.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetExtension(string fileName)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(fileName)) return result;

            // "report.PDF" gives "PDF", with case kept and the dot dropped. A name without an
            // extension gives an empty string.
            result = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(result)) result = string.Empty;
            else result = result.Substring(1);

            return result;
        }

        /// <summary>
        /// This method determines if the string is contained within the list of strings
        /// </summary>
        /// <param name="extension">The file extension</param>
        /// <param name="validExtensions">The list of extensions to compare to</param>
        /// <returns></returns>
        public static bool IsValidExtension(string extension, string[] validExtensions)
        {
            bool isValid = false;

            //assume bad if either parameter is empty
            if (string.IsNullOrEmpty(extension) || validExtensions == null)
            {
                isValid = false;
            }
            else
            {
                // Extensions must match exactly apart from case. "PDF" matches "pdf", but ".pdf"
                // does not match the dotless form GetExtension returns. A null entry in
                // validExtensions throws.
                string extTest = extension.ToLower();
                foreach (string ext in validExtensions)
                {
                    if(ext.ToLower() == extTest)
                    {
                        isValid = true;
                        break;
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Deletes the folder and all the files within the base folder.
        /// </summary>
        /// <param name="folderPath"></param>
        public static void DeleteFolderAndFiles(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                string[] files = Directory.GetFiles(folderPath);
                foreach (string file in files)
                {
                    File.Delete(file);
                }
                // Only top-level files are removed first. Directory.Delete without recursion
                // throws IOException if subfolders remain. A missing folder is ignored.
                Directory.Delete(folderPath);
            }
        }

        /// <summary>
        /// Zips the file given the source files and the target file path.
        /// </summary>
        /// <param name="targetFile"></param>
        /// <param name="sourceFiles"></param>
        public static void ZipFile(string targetFile, List<string> sourceFiles)
        {
            FileStream fileStreamOut = null;
            FileStream fileStreamIn = null;
            ZipOutputStream zipStreamOut = null;
            try
            {
                // File.Create overwrites an existing target file.
                fileStreamOut = File.Create(targetFile);
                zipStreamOut = new ZipOutputStream(fileStreamOut);
                // 9 is the highest compression level; 0 stores without compression.
                zipStreamOut.SetLevel(9);

                byte[] buffer = new byte[4096];
                foreach (string file in sourceFiles)
                {
                    string fileName = Path.GetFileName(file);
                    //use Base64 encode file name to solve Chinese encoding issue
                    fileName = Convert.ToBase64String(new UTF8Encoding().GetBytes(fileName));
                    ZipEntry entry = new ZipEntry(fileName);
                    entry.DateTime = DateTime.Now;
                    zipStreamOut.PutNextEntry(entry);
                    fileStreamIn = File.OpenRead(file);

                    int sourceBytes = 0;
                    do
                    {
                        sourceBytes = fileStreamIn.Read(buffer, 0, buffer.Length);
                        if (sourceBytes == 0)
                        {
                            break;
                        }

                        zipStreamOut.Write(buffer, 0, sourceBytes);
                    }
                    while (sourceBytes > 0);
                    fileStreamIn.Close();
                    // Cleared so that the finally block only closes an input stream left open by
                    // an exception.
                    fileStreamIn = null;
                }
            }
            finally
            {
                if (fileStreamIn != null) fileStreamIn.Close();
                if (zipStreamOut != null)
                {
                    // Finish writes the zip central directory. It must run before the underlying
                    // file stream is closed, or the archive cannot be read.
                    zipStreamOut.Finish();
                    zipStreamOut.Close();
                }

                if (fileStreamOut != null) fileStreamOut.Close();
            }
        }

        public static List<Attachment> GetZipEntry(string zippedFile)
        {
            List<Attachment> attachments = new List<Attachment>();

            // A missing file gives an empty list, not an error.
            if(!File.Exists(zippedFile))
            {
                return attachments;
            }

            string attachmentName = string.Empty;
            Encoding encoding = new UTF8Encoding();

            // The archive is closed on every path, so the file is not left locked.
            using (ZipFile zfile = new ZipFile(zippedFile))
            {
                foreach (ZipEntry entry in zfile)
                {
                    // Names are decoded from Base64 UTF-8, the form ZipFile writes them in. An entry
                    // name that is not valid Base64 makes FromBase64String throw FormatException.
                    attachmentName = encoding.GetString(Convert.FromBase64String(entry.Name));
                    // The third argument is true only when the compressed size is below
                    // Constant.MaxSingleFileSize.
                    attachments.Add(new Attachment(attachmentName, entry.Size, entry.CompressedSize < Constant.MaxSingleFileSize, entry.CompressedSize));
                }
            }

            return attachments;
        }

        /// <summary>
        /// This method takes a list of strings and returns a comma-separated string of the list. 
        /// For example, ['a', 'b', 'c'] => "a,b,c".
        /// The method also removes duplications.
        /// </summary>
        /// <param name="stringList">The input list of strings.</param>
        /// <returns>The comma-separated string.</returns>
        public static string ListValueToString(List<string> stringList)
        {
            // Remove duplications
            stringList.Sort();
            // The caller's list is sorted in place. ["b", "a", "b"] gives "a,b", and an empty list
            // gives an empty string.
            IEnumerable<string> stringListWithoutDups = stringList.Distinct<string>();
            
            string result = string.Empty;

            // Connect the distinct values with comma
            for (int i = 0; i < stringListWithoutDups.Count(); i++)
            {
                result += stringListWithoutDups.ElementAt(i).ToString();
                result += (i == stringListWithoutDups.Count() - 1) ? string.Empty : ",";
            }

            return result;
        }

        private static readonly object SyncLock = new object();

        private const string _characterset = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        public static string RandomString(int length)
        {
            // Random is not thread-safe, so every draw goes through one lock. Characters come from
            // A-Z and 0-9. Length 0 gives an empty string, and a negative length throws
            // ArgumentOutOfRangeException.
            lock(SyncLock)
            {
                return new string(Enumerable.Repeat(_characterset, length).Select(s => s[_random.Next(s.Length)]).ToArray());
            }
        }

        /// <summary>
        /// Reads an integer setting from the config and makes sure it is not below the minimum value
        /// </summary>
        /// <param name="configKey">The setting to read</param>
        /// <param name="minimumValue">The lowest allowed value</param>
        /// <returns></returns>
        private static int GetIntervalAttribute(ConfigKey configKey, int minimumValue)
        {
            int interval = AIFOManager.GetIntegerAttribute(configKey, minimumValue);
            // minimumValue is also the default handed to GetIntegerAttribute. The clamp covers a
            // stored value below it: stored -3 with minimum 1 returns 1.
            if (interval < minimumValue)
            {
                interval = minimumValue;
            }

            return interval;
        }
    }
}
