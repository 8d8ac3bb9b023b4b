/*
 * Static helpers for an installer: they detect the setup phase from the image state, admin rights,
 * Windows bitness and the machine manufacturer, resolve the UI language to a locale code, and read
 * or write settings under the product's HKLM keys. Str64RegPath and progFilesPath are derived from
 * is64Bit and cached, and they prefix every registry and install path, so on 64-bit Windows all
 * keys land under Wow6432Node. AslLanguage caches one locale code that feeds
 * GetResourceTranslation lookups in the embedded XML, the Lang registry value and the Lang/Country
 * fields that LaunchRedirector builds. Most methods catch their own exceptions, log through
 * Log.Instance or Program.LogMessage, and return a default such as false, an empty string or "1".
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.InteropServices;

namespace HPSAInstallerUWP
{
    /// <summary>
    /// This class will host helper methods to work with install process
    /// </summary>
    class InstallUtils
    {
        #region Private Members

        /// <summary>
        /// Cached registry segment returned by Str64RegPath; null means it has not been decided
        /// yet, so the bitness check behind it runs only once.
        /// </summary>
        private static string m_str64RegPath = null;
        /// <summary>
        /// Localization XML read from the embedded resource on the first GetResourceTranslation
        /// call and reused for later lookups.
        /// </summary>
        private static XmlDocument _document = null;
        /// <summary>
        /// Resolved locale code; empty until AslLanguage first runs, then kept for the life of the
        /// process.
        /// </summary>
        private static string _aslLanguage = string.Empty;
        /// <summary>
        /// Three-state cache for IsHPMachine, where null means the test key and manufacturer have
        /// not been checked yet.
        /// </summary>
        private static bool? _isHPMachine = null;
        /// <summary>
        /// Cached install root from progFilesPath; null until its first read.
        /// </summary>
        private static string m_progFilesPath = null;

        #endregion

        #region Internal Methods

        // Summary:
        //     Method to verify if install is in OOBE or not
        internal static bool IsPreinstall()
        {
            bool isPreinstalled = false;
            try
            {
                // The native Setup\State key is tried first. The Wow6432Node copy is tried only
                // when that key cannot be opened, and if neither exists the method reports false.
                string path = "Software\\Microsoft\\Windows\\CurrentVersion\\Setup\\State";
                Log.Instance.LogMessage("IsPreinstall: Checking if presintall mode");
                RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
                if (key == null)
                {
                    path = "Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Setup\\State";
                    key = Registry.LocalMachine.OpenSubKey(path);
                    if (key == null)
                    {
                        Log.Instance.LogMessage(key + " key is null, returning false");
                        return false;
                    }
                }

                // checking for the ImageState to be preset or not.
                string imageState = (string)key.GetValue("ImageState", "");
                // A present, non-empty ImageState other than IMAGE_STATE_COMPLETE counts as
                // preinstall. A missing value, the complete state or any registry exception leaves
                // the result false.
                if (!string.IsNullOrEmpty(imageState))
                {
                    Log.Instance.LogMessage(key + " key is present, ImageState=" + imageState);
                    if (imageState != "IMAGE_STATE_COMPLETE")
                    {
                        isPreinstalled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("Exception in IsPreinstall: " + ex.Message);
            }
            return isPreinstalled;
        }

        // Summary:
        //     Method to check version of hpsa currently installed on machine
        internal static string GetCurrentInstallerVersion()
        {
            string version = "";
            try
            {
                // Reads the HPSAVersion appSetting from the executable's config and round-trips it
                // through Version, so "01.2.3" comes back as "1.2.3". A missing key, a value
                // Version cannot parse or an unreadable config is logged and yields an empty
                // string.
                version = (new Version(System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings["HPSAVersion"].Value)).ToString();
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("exception in getCurrentInstallerVersion: " + ex.Message);
            }
            return version;
        }

        /// <summary>
        /// Returns the text for strKey in the current AslLanguage from the embedded localization
        /// XML, which is loaded on first use and cached in _document. Any failure, including a
        /// missing node, gives an empty string instead of an exception.
        /// </summary>
        internal static string GetResourceTranslation(string strKey)
        {
            try
            {
                if (_document == null)
                {
                    _document = new XmlDocument();
                    if (_document.ChildNodes.Count < 1)
                    {
                        using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("HPSAInstallerUWP.Installer_Localize.xml"))
                        {
                            StreamReader reader = new StreamReader(stream);
                            _document.LoadXml(reader.ReadToEnd());
                        }
                    }
                }
                // The XPath is relative to the root element: with AslLanguage de-DE and key Title
                // it selects de-DE/Title. A missing node makes InnerText throw on null, and the
                // catch turns that into an empty string.
                return _document.DocumentElement.SelectSingleNode(AslLanguage + "/" + strKey).InnerText;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Maps the current UI culture to one of the locale codes used by the localization XML and
        /// the redirector by matching its two-letter prefix. Languages with no entry fall back to
        /// en-US, and some related languages share one code: ca, gl and eu become es-ES, and nb, no
        /// and nn become nb-NO.
        /// </summary>
        internal static string AslLanguage
        {
            get
            {
                try
                {
                    // Every branch and the catch store a non-empty code, so once a value is
                    // cached, later reads skip the mapping entirely.
                    if (string.IsNullOrEmpty(_aslLanguage))
                    {
                        System.Globalization.CultureInfo uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
                        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
                        string language = uiCulture.Name.ToLowerInvariant();
                        Log.Instance.LogMessage("current language: " + language);
                        // The invariant culture has an empty name and goes to en-US. A name
                        // shorter than two characters would make Substring throw, and the catch
                        // also turns that into en-US.
                        if (language != "")
                            switch (language.Substring(0, 2))
                            {
                                case "ar":
                                    _aslLanguage = "ar-SA";
                                    break;
                                case "bg":
                                    _aslLanguage = "bg-BG";
                                    break;
                                case "ca":
                                    _aslLanguage = "es-ES";
                                    break;
                                case "gl":
                                    _aslLanguage = "es-ES";
                                    break;
                                case "eu":
                                    _aslLanguage = "es-ES";
                                    break;
                                case "pt":
                                    // Only Brazilian Portuguese keeps pt-BR; pt-pt and every other
                                    // pt culture get pt-PT.
                                    if (language == "pt-br")
                                    {
                                        _aslLanguage = "pt-BR";
                                    }
                                    else
                                    {
                                        _aslLanguage = "pt-PT";
                                    }
                                    break;
                                case "cs":
                                    _aslLanguage = "cs-CZ";
                                    break;
                                case "da":
                                    _aslLanguage = "da-DK";
                                    break;
                                case "et":
                                    _aslLanguage = "et-EE";
                                    break;
                                case "nl":
                                    _aslLanguage = "nl-NL";
                                    break;
                                case "en":
                                    _aslLanguage = "en-US";
                                    break;
                                case "fi":
                                    _aslLanguage = "fi-FI";
                                    break;
                                case "fr":
                                    _aslLanguage = "fr-FR";
                                    break;
                                case "de":
                                    _aslLanguage = "de-DE";
                                    break;
                                case "el":
                                    _aslLanguage = "el-GR";
                                    break;
                                case "he":
                                    _aslLanguage = "he-IL";
                                    break;
                                case "hu":
                                    _aslLanguage = "hu-HU";
                                    break;
                                case "hr":
                                    _aslLanguage = "hr-HR";
                                    break;
                                case "it":
                                    _aslLanguage = "it-IT";
                                    break;
                                case "ja":
                                    _aslLanguage = "ja-JP";
                                    break;
                                case "ko":
                                    _aslLanguage = "ko-KR";
                                    break;
                                case "lt":
                                    _aslLanguage = "lt-LT";
                                    break;
                                case "lv":
                                    _aslLanguage = "lv-LV";
                                    break;
                                case "nb":
                                    _aslLanguage = "nb-NO";
                                    break;
                                case "no":
                                    _aslLanguage = "nb-NO";
                                    break;
                                case "nn":
                                    _aslLanguage = "nb-NO";
                                    break;
                                case "pl":
                                    _aslLanguage = "pl-PL";
                                    break;
                                case "ro":
                                    _aslLanguage = "ro-RO";
                                    break;
                                case "ru":
                                    _aslLanguage = "ru-RU";
                                    break;
                                case "sk":
                                    _aslLanguage = "sk-SK";
                                    break;
                                case "sl":
                                    _aslLanguage = "sl-SI";
                                    break;
                                case "sr":
                                    _aslLanguage = "sr-BA";
                                    break;
                                case "zh":
                                    // Any other zh culture (for example zh-sg) gets en-US, as an
                                    // unknown language does.
                                    _aslLanguage = "en-US";
                                    if (language == "zh-cn")
                                    {
                                        _aslLanguage = "zh-CN";
                                    }
                                    if (language == "zh-hk")
                                    {
                                        _aslLanguage = "zh-HK";
                                        break;
                                    }
                                    // zh-tw normally maps to zh-TW, but when the formatting
                                    // culture is zh-hk while the UI culture is zh-tw, the zh-HK
                                    // resources are chosen instead.
                                    if (language == "zh-tw")
                                    {
                                        if (culture.Name.ToLowerInvariant() == "zh-hk")
                                        {
                                            _aslLanguage = "zh-HK";
                                            break;
                                        }
                                        _aslLanguage = "zh-TW";
                                    }
                                    break;
                                case "es":
                                    _aslLanguage = "es-ES";
                                    break;
                                case "sv":
                                    _aslLanguage = "sv-SE";
                                    break;
                                case "th":
                                    _aslLanguage = "th-TH";
                                    break;
                                case "tr":
                                    _aslLanguage = "tr-TR";
                                    break;
                                case "uk":
                                    _aslLanguage = "uk-UA";
                                    break;
                                default:
                                    _aslLanguage = "en-US";
                                    break;
                            }
                        else _aslLanguage = "en-US";
                    }
                }
                catch
                {
                    // Any exception while resolving leaves en-US, so callers always receive a code
                    // that contains a dash.
                    _aslLanguage = "en-US";

                }
                return _aslLanguage;
            }
        }

        // Summary:
        //     Method to verify if user running has admin rigths. Even if user is not logged in as admin, 
        // he could be running installer through elevation
        internal static bool HasAdminRights()
        {
            try
            {
                // Admin rights are inferred by trying to create or overwrite an empty init.txt
                // under Windows\help\oem on the system drive. Success returns true, and any
                // exception, such as access denied or a missing folder, returns false. The probe
                // leaves that file empty as a side effect.
                string path = System.IO.Path.GetPathRoot(Environment.SystemDirectory) + "Windows\\help\\oem\\init.txt";
                File.WriteAllText(path, "");
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Summary:
        //     Method to verify if this is an IXVEVO machine or not
        public static bool IsHPMachine
        {
            get
            {
                if (_isHPMachine == null)
                {
                    // A test override comes first: an IsHPPC value equal to "false", compared
                    // case-insensitively, forces and caches false without querying WMI. Any other
                    // value is ignored.
                    RegistryKey testKey = Registry.LocalMachine.OpenSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPSATest");
                    if (testKey != null && testKey.GetValue("IsHPPC") != null && String.Compare(testKey.GetValue("IsHPPC").ToString(), "false", true) == 0)
                    {
                        _isHPMachine = false;
                        return false;
                    }

                    // The cache is set to false before the WMI query, so an empty manufacturer, or
                    // one that matches none of the patterns, is remembered as false.
                    _isHPMachine = false;
                    string manufacturer = InstallUtils.GetManufacturer();
                    if (!string.IsNullOrEmpty(manufacturer))
                    {
                        manufacturer = manufacturer.ToLowerInvariant();
                        // The lowercased manufacturer matches if it starts with the two-letter
                        // prefix, contains the space-padded token after its first character, or
                        // contains any of the three other substrings. For example "velvito
                        // calmelix inc." matches, while "chp" does not.
                        if (manufacturer.IndexOf(" hp ", 0, manufacturer.Length) > 0 ||
                            manufacturer.IndexOf("velvito-calmelix") > -1 ||
                            manufacturer.IndexOf("velvito calmelix") > -1 ||
                            manufacturer.StartsWith("hp") ||
                            manufacturer.IndexOf("solvorix") > -1)
                        {
                            _isHPMachine = true;
                        }
                    }
                }
                return (bool)_isHPMachine;
            }
        }

        /// <summary>
        /// Returns the Manufacturer property of the first Win32_ComputerSystem instance, or an
        /// empty string when the query fails or yields no instance. The searcher is disposed in
        /// finally whether the query succeeds or not.
        /// </summary>
        internal static string GetManufacturer()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select Manufacturer from Win32_ComputerSystem");
            string manufacturer = string.Empty;
            try
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    manufacturer = (string)queryObj["Manufacturer"];
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("exception trying to get GetManufacturer: " + ex.Message);
            }
            finally { searcher.Dispose(); }
            return manufacturer;
        }

        /// <summary>
        /// record in the registry whether the installer is running silently in OOBE
        /// </summary>
        internal static void SetOOBEMode(bool isSilent)
        {
            try
            {

                string postOOBE = "0";
                // PostOOBE is "1" only for a silent install while the image is still in
                // preinstall. An interactive run, or any run after setup has completed, records
                // "0".
                if (IsPreinstall() && isSilent)
                {
                    postOOBE = "1";
                }
                // The key is opened writable so the existing value can be replaced, and it is
                // created when absent. Any registry error is logged rather than thrown.
                RegistryKey hpKey = Registry.LocalMachine.OpenSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF", true);
                if (hpKey == null)
                {
                    hpKey = Registry.LocalMachine.CreateSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF");
                }
                hpKey.SetValue("PostOOBE", postOOBE);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("InstallUtils::SetOOBEMode: Error: " + ex.Message);
            }
        }

        /// <summary>
        /// save the resolved language code in the registry
        /// </summary>
        internal static void setAslLanguage()
        {
            try
            {
                // Reading AslLanguage here resolves and caches the language first. The code, for
                // example fr-FR, is then written as Lang under the HPHC key, which is created if
                // absent.
                string ASL = AslLanguage;
                RegistryKey hkHPHC = Registry.LocalMachine.OpenSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport\\HPHC", true);
                if (hkHPHC == null)
                {
                    hkHPHC = Registry.LocalMachine.CreateSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport\\HPHC");
                }
                hkHPHC.SetValue("Lang", ASL);
                Program.LogMessage("Setting Language Key: " + ASL);
                Program.LogMessage("");
            }
            catch (Exception ex)
            {
                Program.LogMessage(string.Format("exception in setAslLanguage:{0}", ex.Message));
            }
        }

        internal static string getMainAppPath()
        {
            // Every product path is built on progFilesPath, so on 64-bit Windows this resolves to
            // something like C:\Program Files (x86)\IXVEVO\IXVEVO Support Framework\.
            // getContactPath and getResourcesPath append to it directly and depend on its trailing
            // backslash.
            return InstallUtils.progFilesPath + "\\IXVEVO\\IXVEVO Support Framework\\";
        }

        /// <summary>
        /// Resolves the 32-bit Program Files folder once and caches it in m_progFilesPath.
        /// </summary>
        internal static string progFilesPath
        {
            get
            {
                if (m_progFilesPath == null)
                {
                    string programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    if (InstallUtils.is64Bit)
                    {
                        // On 64-bit Windows a 64-bit process receives C:\Program Files, and the
                        // suffix turns it into C:\Program Files (x86). A 32-bit process already
                        // receives the (x86) folder, which is kept as is.
                        if (programFilesFolder.EndsWith("(x86)"))
                            m_progFilesPath = programFilesFolder;
                        else
                            m_progFilesPath = programFilesFolder + " (x86)";
                    }
                    else
                    {
                        m_progFilesPath = programFilesFolder;
                    }
                }
                return m_progFilesPath;
            }
        }

        internal static string getContactPath()
        {
            return InstallUtils.getMainAppPath() + "Resources\\Contact\\";
        }

        internal static string getResourcesPath()
        {
            return InstallUtils.getMainAppPath() + "Resources";
        }

        internal static bool verifyHPSignature(string filePath)
        {
            try
            {
                // Any exception from the validation call is logged and reported as false, so
                // callers only ever see a yes or no answer.
                return HPSAInstallerUWP.Validation.VerifyHPSignature(filePath);
            }
            catch (Exception ex)
            {
                Program.LogMessage("exception in verifyHPSignature: " + ex.Message);
                return false;
            }
        }

        internal static string _SysID
        {
            get
            {
                try
                {
                    // Returns SysID from the product key, or an empty string when the key or value
                    // is missing or the read fails.
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport");
                    if (hpKey != null)
                    {
                        return (string)hpKey.GetValue("SysID", "");
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.CreateSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport");
                    // The setter creates the key when it is absent. A failed write is ignored.
                    hpKey.SetValue("SysID", value);
                }
                catch { }
            }
        }

        /// <summary>
        /// Notification preference stored as a string under the HPSF key. Reads return "1" when the
        /// key or value is missing or the read fails, and the setter creates the key if needed and
        /// ignores write errors silently.
        /// </summary>
        internal static string NotifyPopupSetting
        {
            get
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF");
                    if (hpKey != null)
                    {
                        return (string)hpKey.GetValue("NotifyPopup", "1");
                    }
                    else
                    {
                        return "1";
                    }
                }
                catch
                {
                    return "1";
                }
            }
            set
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.CreateSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF");
                    hpKey.SetValue("NotifyPopup", value);
                }
                catch { }
            }
        }

        /// <summary>
        /// Uses the same storage and "1" default as NotifyPopupSetting but for the NotifyTray
        /// value; here, read and write errors are also logged.
        /// </summary>
        internal static string NotifyTraySetting
        {
            get
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF");
                    if (hpKey != null)
                    {
                        return (string)hpKey.GetValue("NotifyTray", "1");
                    }
                    else
                    {
                        return "1";
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.LogMessage("Error in NotifyTraySetting: get: " + ex.Message);
                    return "1";
                }
            }
            set
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.CreateSubKey("Software\\" + InstallUtils.Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF");
                    hpKey.SetValue("NotifyTray", value);
                }
                catch (Exception ex)
                {
                    Log.Instance.LogMessage("Error in NotifyTraySetting: set: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies each value of sourceKey into destinationKey, overwriting values with the same
        /// name, and when recursive is true repeats the copy for every subkey, creating destination
        /// subkeys as needed. Exceptions are not caught here, so callers must handle access errors,
        /// and destinationKey must be writable.
        /// </summary>
        internal static void CopyKey(RegistryKey sourceKey, RegistryKey destinationKey, bool recursive)
        {
            string[] valueNames = sourceKey.GetValueNames();
            for (int index = 0; index < valueNames.Length; ++index)
            {
                string valueName = valueNames[index];
                object value = sourceKey.GetValue(valueName);
                RegistryValueKind valueKind = sourceKey.GetValueKind(valueName);
                // Passing the source kind keeps types such as DWORD, binary or multi-string
                // instead of letting SetValue infer a kind from the object.
                destinationKey.SetValue(valueName, value, valueKind);
            }
            if (!recursive)
                return;
            string[] subKeyNames = sourceKey.GetSubKeyNames();
            for (int index = 0; index < subKeyNames.Length; ++index)
            {
                string subKeyName = subKeyNames[index];
                // Source subkeys are opened read-only, and both handles are disposed after each
                // branch, so deep trees do not leave keys open.
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(subKeyName))
                using (RegistryKey destinationSubKey = destinationKey.CreateSubKey(subKeyName))
                    CopyKey(sourceSubKey, destinationSubKey, recursive);
            }
        }

        /// <summary>
        /// as per input launch our redirector page
        /// </summary>
        /// <param name="Context"></param>
        internal static void LaunchRedirector(string Context)
        {
            string pnumber = string.Empty;
            string pname = string.Empty;
            string lang = string.Empty;
            string country = string.Empty;
            string pL = string.Empty;
            try
            {
                // A null or empty Context means nothing is launched and no WMI queries run.
                if (!string.IsNullOrEmpty(Context))
                {
                    try
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct"))
                        {
                            foreach (ManagementObject queryObj in searcher.Get())
                            {
                                // The SKU from Win32_ComputerSystemProduct is preferred; the first
                                // instance with a non-empty SKUNumber wins.
                                if (queryObj["SKUNumber"] != null && !string.IsNullOrEmpty(queryObj["SKUNumber"].ToString()))
                                {
                                    pnumber = queryObj["SKUNumber"].ToString();
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.LogMessage("LaunchRedirector: SKUNumber error: " + ex.Message);
                    }

                    try
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\wmi", "Select * from MS_SystemInformation"))
                        {
                            foreach (ManagementObject queryObj in searcher.Get())
                            {
                                // The first MS_SystemInformation instance supplies the family and
                                // product name, and it supplies SystemSKU only when the first
                                // query found no SKU. A null SystemSKU or product name throws and
                                // is logged, and values already read are kept.
                                pL = (string)queryObj["SystemFamily"];
                                if (string.IsNullOrEmpty(pnumber))
                                    pnumber = queryObj["SystemSKU"].ToString();
                                pname = queryObj["SystemProductName"].ToString();
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.LogMessage("LaunchRedirector: pl/pname error: " + ex.Message);
                    }
                    if (!string.IsNullOrEmpty(pnumber))
                    {
                        // The SKU is cut at the first '#' that is not its first character and then
                        // capped at 10 characters; for example "ABC12UA#ABA" becomes "ABC12UA".
                        pnumber = pnumber.IndexOf('#') > 0 ? pnumber.Substring(0, pnumber.IndexOf('#')) : pnumber;
                        if (pnumber.Length > 10)  //safety check
                            pnumber = pnumber.Substring(0, 10);
                    }

                    if (Program.isHPMachine && !string.IsNullOrEmpty(pL))
                    {
                        // The product line is sent only when Program.isHPMachine is set. The
                        // family is truncated to 11 characters and its last two are kept, so
                        // "ABCDEFGHIJKLMN" yields "JK" and "WXYZ" yields "YZ".
                        pL = pL.Length > 11 ? pL.Substring(0, 11) : pL;
                        pL = pL.Substring(pL.Length - 2);
                    }
                    else
                        pL = string.Empty;
                    Log.Instance.LogMessage("LaunchRedirector: 3");
                    // Lang and Country come from the cached locale code: pt-BR gives lang "pt" and
                    // country "BR". Every code AslLanguage produces has exactly two letters after
                    // its last dash, which the fixed length of 2 depends on.
                    lang = InstallUtils.AslLanguage.Substring(0, InstallUtils.AslLanguage.IndexOf("-"));
                    country = InstallUtils.AslLanguage.Substring(InstallUtils.AslLanguage.LastIndexOf("-") + 1, 2);
                    // Only PNumber, PName and Context are URL-encoded; PL, Country and Lang are
                    // inserted as they are.
                    string query = "?PNumber=" + System.Web.HttpUtility.UrlEncode(pnumber);
                    query += "&PName=" + System.Web.HttpUtility.UrlEncode(pname) + "&PL=" + pL + "&Country=" + country + "&Lang=" + lang + "&Context=" + System.Web.HttpUtility.UrlEncode(Context);
                    Log.Instance.LogMessage("LaunchRedirector: 4");
                    Log.Instance.LogMessage("In LaunchRedirector, the query is:" + query);
                    // The full URL is passed to Process.Start, which opens it with the default
                    // handler for its scheme. A failure here is logged by the outer catch.
                    System.Diagnostics.Process.Start(getRedirectorURL() + query);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("LaunchRedirector::Error: " + ex.Message);
            }
        }

        internal static string getRedirectorURL()
        {
            try
            {
                // A non-empty HPSALauncherUrl value under the Velvito-Calmelix test key overrides
                // the built-in redirector address. A missing key, an empty value or a read error
                // falls back to the default.
                RegistryKey hKey = Registry.LocalMachine.OpenSubKey(@"Software\" + InstallUtils.Str64RegPath + @"Velvito-Calmelix\HPSATest");
                if (hKey != null)
                {
                    string launcherURL = hKey.GetValue("HPSALauncherUrl", "").ToString();
                    if (!string.IsNullOrEmpty(launcherURL))
                    {
                        return launcherURL;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("getRedirectorURL::Error: " + ex.Message);
            }
            return "https://redirector.example/Common/npcRedirectorPage.asp";
        }

        #endregion Internal Methods

        #region Internal Properties

        /// <summary>
        /// depending on whether this OS is 32 or 64 bit, set the path to be used in reading regkeys
        /// </summary>
        internal static string Str64RegPath
        {
            get
            {
                if (m_str64RegPath == null)
                {
                    // The trailing backslash lets callers concatenate directly, so "Software\" +
                    // this + "IXVEVO\..." becomes Software\Wow6432Node\IXVEVO\... on 64-bit
                    // Windows and Software\IXVEVO\... on 32-bit Windows.
                    m_str64RegPath = InstallUtils.is64Bit ? "Wow6432Node\\" : "";
                }
                return m_str64RegPath;
            }
        }

        internal static bool is64Bit
        {
            get
            {
                // Bitness is inferred from whether SysWOW64\notepad.exe exists on the system
                // drive, a folder that only 64-bit Windows has. Unlike Str64RegPath and
                // progFilesPath, this check reads the file system on every call.
                string wowFileName = Path.GetPathRoot(Environment.SystemDirectory) + @"windows\syswow64\notepad.exe";
                if (File.Exists(wowFileName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion Internal Properties
    }
}
