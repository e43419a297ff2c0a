using log4net;
using log4net.Config;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace EvnoVel
{
    /// <summary>
    /// Wraps a log4net ILog. The static constructor sets up log4net once per process from XML kept
    /// in the registry.
    /// </summary>
    public class Logger
    {
        private readonly ILog logger;

        /// <summary>
        /// When the Windows user changes, the per-user file path and configuration are rewritten
        /// before log4net is configured, so each user logs to a file carrying their own name.
        /// </summary>
        static Logger()
        {
            try
            {
                var userName = SystemInformation.UserName;
                var reg = new RegistryHelper();
                var lastUser = reg.Read("LastUser");
                // Both SaveLogInfo and the path rewrite below use the placeholder
                // "Last-Norroro-User". On first run lastUser is empty, so that placeholder is
                // replaced with the current user name.
                if (userName != lastUser)
                {
                    /* if the logger config is different from the one in registry, keep the logfile with last norroro user, then overwrite the user name config in registry */
                    SaveLogInfo(userName);

                    //// if running the app the first time, just use "Last-Norroro-User".
                    if (String.IsNullOrEmpty(lastUser))
                    {
                        lastUser = "Last-Norroro-User";
                    }

                    string logFile = reg.Read("LogFile");
                    if (String.IsNullOrEmpty(logFile))
                    {
                        logFile = Constant.InitLogFile;
                    }
                    //// replace the last one with user name. Then re-save the configuration with new parameters.
                    reg.Save("LogFile", logFile.Replace(lastUser, userName));
                    reg.Save("LastUser", userName);
                }

                var logInfo = ReadLogInfo();
                var doc = new XmlDocument();
                doc.LoadXml(logInfo);
                XmlConfigurator.Configure(doc.DocumentElement);
            }
            catch (Exception e)
            {
                // A configuration failure only shows its message. The logger objects are still
                // created, with log4net left unconfigured.
                MessageBox.Show(e.Message);
            }
        }

        public Logger(Type type)
        {
            logger = LogManager.GetLogger(type);
        }

        /// <summary>
        /// Save the Log Info
        /// </summary>
        /// <param name="username">The login id for Norroro</param>
        public static void SaveLogInfo(string username)
        {
            //// open the configuration of the dll and get the raw XML
            var logInfo = System.Configuration.ConfigurationManager.OpenExeConfiguration(Utils.GetAppPath() + "CyviFen.dll")
                .Sections["log4net"]
                .SectionInformation.GetRawXml();
            
            // Only the "Last-Norroro-User" placeholder is replaced, so the saved XML points its
            // file paths at the given user.
            var userLogConfig = logInfo.Replace("Last-Norroro-User", username);
            
            var reg = new RegistryHelper();
            reg.Save("LogConfig", userLogConfig);
        }

        public void ErrorLog(Exception ex)
        {
            logger.Error("Error encountered,", ex);
        }

        public void BasicLog(string info)
        {
            logger.Info(info);
        }

        public void ExtendLog(string info)
        {
            ExtendLog(info, null);
        }

        /// <summary>
        /// If the log level is 1, will record extended log info in log file.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="data">The data.</param>
        public void ExtendLog(string info, Hashtable data)
        {
            if (!AIFOManager.IsConfigurationInformationLoaded)
            {
                return;
            }

            string logLevel = AIFOManager.GetAttribute(ConfigKey.LogLevel);
            // Extended logging happens only when the configured level is exactly "1", and only
            // after the configuration has been loaded. Before that, calls are dropped silently.
            if (string.IsNullOrEmpty(logLevel) || !@"1".Equals(logLevel))
            {
                return;
            }

            string strData = string.Empty;
            if (data != null && data.Count > 0)
            {
                var lstData = new List<string>();
                foreach (string key in data.Keys)
                {
                    // Any key that contains "password", in any letter case, has its value masked
                    // in the log.
                    string val = key.ToLowerInvariant().Contains(@"password")
                        ? @"******"
                        : (data[key] != null ? data[key].ToString() : string.Empty);
                    // Keys are cast to string in the foreach, so a Hashtable with non-string keys
                    // throws InvalidCastException here.
                    lstData.Add("[" + key + ":" + val + "]");
                }
                if (lstData.Count > 0)
                {
                    strData = "    Data--> " + string.Join(" ", lstData.ToArray());
                }
            }

            logger.Info(info + strData);
        }

        /// <summary>
        /// Log the error and popus up error messagebox.
        /// </summary>
        /// <param name="ex">The exception.</param>
        public void ExceptionLog(Exception ex)
        {
            logger.Error("Error encountered,", ex);
            Utils.ShowMessage(MessageResource.EncounteredError, IconType.Icon_Error);
        }

        /// <summary>
        /// Gets Log Information.
        /// </summary>
        /// <returns>Log Info.</returns>
        private static string ReadLogInfo()
        {
            //// update Username in .config
            var userName = SystemInformation.UserName;
            var reg = new RegistryHelper();
            // The registry copy saved on a user change takes priority. The config file next to the
            // add-in is used only when the registry value is empty.
            string logInfo = reg.Read("LogConfig");

            //// if logger config is not set yet, read from local file
            if (string.IsNullOrEmpty(logInfo))
            {
                logInfo = System.Configuration.ConfigurationManager.OpenExeConfiguration(Utils.GetAppPath() + "CyviFen.dll")
                .Sections["log4net"]
                .SectionInformation.GetRawXml().Replace("Last-Norroro-User", userName);
            }

            return logInfo;
        }
    }
}
