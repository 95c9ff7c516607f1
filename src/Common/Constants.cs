/*
 * Holds fixed names and paths for the application and derives the data folder, the config file
 * path and a shortened program version at run time. isValidComputeBoxVersion compares a version
 * string with ProgramVersion by their first two dot-separated parts.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Net.Sockets;

namespace Common
{
    internal static class Constants
    {
        public const uint RC_VALUE = 0;
        public const bool IS_RC = false;

        public const string COMPANY_NAME = "EvnoNia";
        public const string SECONDARY_FOLDER = "D:\\EvnoNia";
        public const string PROGRAMDATA_FOLDER = "EvnoNia";
        public const string GUI_TITLE = "EvnoNia";
        public const string CONFIG_FILENAME = "config.json";

        /// <summary>
        /// Each read builds the path under the common application data folder and creates the
        /// directory if it is missing, so callers can write into it directly.
        /// </summary>
        public static string ProgramDataFolderPath
        {
            get
            {
                var res = new DirectoryInfo(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                 PROGRAMDATA_FOLDER));
                if (!res.Exists)
                {
                    res.Create();
                }
                return res.FullName;
            }
        }

        /// <summary>
        /// Reading this also creates the data folder through ProgramDataFolderPath.
        /// </summary>
        public static string ConfigPath
        {
            get
            {
                return Path.Combine(ProgramDataFolderPath, CONFIG_FILENAME);
            }
        }

        public static string ProgramVersion
        {
            get
            {
                try
                {
                    var progV = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                    if (!String.IsNullOrWhiteSpace(progV))
                    {
                        string[] splittedVersion = progV.Split('.');

                        if (splittedVersion != null && splittedVersion.Length > 2)
                        {
                            string resVersion = splittedVersion[0] + "." + splittedVersion[1] + "." + splittedVersion[2];
                            return resVersion;
                        }
                        return progV;
                    }
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// True only when the string is not blank, is not "invalid" in any letter case, and its
        /// first two parts equal the program's as text. For example, 1.2.7 matches program version
        /// 1.2.3, but 1.3.0 does not. An empty ProgramVersion splits into one part and so never
        /// matches.
        /// </summary>
        public static bool isValidComputeBoxVersion(string boxVersion)
        {
            if (!String.IsNullOrWhiteSpace(boxVersion) && !boxVersion.ToLower().Equals("invalid"))
            {
                var programV = ProgramVersion.Split('.');
                var boxV = boxVersion.Split('.');

                if (programV.Length >= 2 && boxV.Length >= 2
                    && programV[0].Equals(boxV[0])
                    && programV[1].Equals(boxV[1]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
