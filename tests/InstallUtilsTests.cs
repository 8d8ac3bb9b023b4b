/*
 * Exercises InstallUtils against the real registry, thread cultures and the XML file the WMI
 * searcher reads. Covered are preinstall detection from the image state, resource lookup, the ASL
 * language, registry key copying, the manufacturer and the query that LaunchRedirector logs.
 * InstallUtils reads these globals directly, so each test sets them first: registry values through
 * SetImageState, cultures through TestSupport.UseCulture and WMI data through UseWmiData.
 * LaunchRedirector returns nothing to inspect, so its query is read back from the log.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace HPSAInstallerUWP.Tests
{
    public class InstallUtilsTests
    {
        /// <summary>
        /// SetImageState clears both this key and its Wow6432Node twin, so only one of them holds a
        /// value at a time.
        /// </summary>
        private const string SetupState = @"Software\Microsoft\Windows\CurrentVersion\Setup\State";
        private const string SetupStateWow = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Setup\State";
        /// <summary>
        /// Must match the logged text exactly, or LoggedQuery finds nothing and returns null.
        /// </summary>
        private const string QueryMarker = "In LaunchRedirector, the query is:";

        /// <summary>
        /// Both trees are deleted first, with throwOnMissingSubKey false, so a value left by an
        /// earlier step cannot leak in; a null path leaves neither key present.
        /// </summary>
        private static void SetImageState(string path, string imageState)
        {
            Registry.LocalMachine.DeleteSubKeyTree(SetupState, false);
            Registry.LocalMachine.DeleteSubKeyTree(SetupStateWow, false);
            if (path != null)
                Registry.LocalMachine.CreateSubKey(path).SetValue("ImageState", imageState);
        }

        [Fact]
        public void IsPreinstallIsTrueOnlyForAnImageStateOtherThanComplete()
        {
            // With neither key present the test expects false.
            SetImageState(null, null);
            Assert.False(InstallUtils.IsPreinstall());
            SetImageState(SetupState, "IMAGE_STATE_COMPLETE");
            Assert.False(InstallUtils.IsPreinstall());
            SetImageState(SetupState, "IMAGE_STATE_UNDEPLOYABLE");
            Assert.True(InstallUtils.IsPreinstall());
            // A value under the Wow6432Node key alone is enough for true.
            SetImageState(SetupStateWow, "IMAGE_STATE_SPECIALIZE_RESEAL_TO_OOBE");
            Assert.True(InstallUtils.IsPreinstall());
            // Restores the empty state for later tests.
            SetImageState(null, null);
        }

        [Fact]
        public void GetResourceTranslationReadsTheKeyUnderTheLanguageNode()
        {
            TestSupport.UseCulture("en-US", "en-US");
            Assert.Equal("You need administrator rights to run this installer.", InstallUtils.GetResourceTranslation("AdminRightsRequired"));
            // An unknown key is expected to give an empty string, not null or an exception.
            Assert.Equal("", InstallUtils.GetResourceTranslation("NoSuchKey"));
        }

        /// <summary>
        /// The zh-HK row shows the culture can decide the result even under a zh-TW UI culture;
        /// vi-VN falls back to en-US.
        /// </summary>
        [Theory]
        [InlineData("pt-BR", "pt-BR", "pt-BR")]
        [InlineData("pt-PT", "pt-PT", "pt-PT")]
        [InlineData("zh-TW", "zh-HK", "zh-HK")]
        [InlineData("zh-TW", "zh-TW", "zh-TW")]
        [InlineData("vi-VN", "vi-VN", "en-US")]
        public void AslLanguageMapsTheUICulture(string uiCulture, string culture, string expected)
        {
            // UseCulture also clears the cached language, otherwise an earlier row's value would
            // be read back.
            TestSupport.UseCulture(uiCulture, culture);
            Assert.Equal(expected, InstallUtils.AslLanguage);
        }

        [Fact]
        public void CopyKeyKeepsValueKindsAndCopiesSubkeysOnlyWhenRecursive()
        {
            const string root = @"Software\HPSAInstallerUWP.Tests";
            // Removes a tree left by an earlier failed run; false stops it throwing when there is
            // none.
            Registry.LocalMachine.DeleteSubKeyTree(root, false);
            RegistryKey source = Registry.LocalMachine.CreateSubKey(root + @"\Source");
            source.SetValue("Name", "value", RegistryValueKind.String);
            source.SetValue("Path", "expandable", RegistryValueKind.ExpandString);
            source.SetValue("Count", 7, RegistryValueKind.DWord);
            source.SetValue("List", new[] { "a", "b" }, RegistryValueKind.MultiString);
            source.CreateSubKey("Child").SetValue("Inner", "child value");
            RegistryKey flat = Registry.LocalMachine.CreateSubKey(root + @"\Flat");
            RegistryKey deep = Registry.LocalMachine.CreateSubKey(root + @"\Deep");

            // Flat gets only the values, while Deep also gets the Child subkey.
            InstallUtils.CopyKey(source, flat, false);
            InstallUtils.CopyKey(source, deep, true);

            Assert.Equal(RegistryValueKind.String, flat.GetValueKind("Name"));
            Assert.Equal("value", flat.GetValue("Name"));
            Assert.Equal(RegistryValueKind.ExpandString, flat.GetValueKind("Path"));
            Assert.Equal(RegistryValueKind.DWord, flat.GetValueKind("Count"));
            // The DWord reads back as a boxed int 7.
            Assert.Equal(7, flat.GetValue("Count"));
            Assert.Equal(RegistryValueKind.MultiString, flat.GetValueKind("List"));
            Assert.Equal(new[] { "a", "b" }, (string[])flat.GetValue("List"));
            // A non-recursive copy adds no subkeys.
            Assert.Empty(flat.GetSubKeyNames());
            Assert.Equal("child value", deep.OpenSubKey("Child").GetValue("Inner"));
            Registry.LocalMachine.DeleteSubKeyTree(root);
        }

        private static void UseWmiData(string xml)
        {
            // One fixed file is overwritten on each call; the searcher reads WMI_DATA again on
            // every query, so the new data applies at once.
            string path = Path.Combine(Path.GetTempPath(), "HPSAInstallerUWP.Tests-wmi.xml");
            File.WriteAllText(path, xml);
            Environment.SetEnvironmentVariable("WMI_DATA", path);
        }

        [Fact]
        public void GetManufacturerReadsTheComputerSystemInstance()
        {
            UseWmiData(@"<wmi><namespace name=""root\cimv2""><Win32_ComputerSystem Manufacturer=""IXVEVO"" /></namespace></wmi>");
            Assert.Equal("IXVEVO", InstallUtils.GetManufacturer());
            UseWmiData(@"<wmi><namespace name=""root\wmi""><Win32_ComputerSystem Manufacturer=""IXVEVO"" /></namespace></wmi>");
            // The instance sits in root\wmi, not in the default root\cimv2 scope, so no instance
            // matches and an empty string is expected.
            Assert.Equal("", InstallUtils.GetManufacturer());
        }

        // The query LaunchRedirector logs for the context, or null when it logs none.
        private static string LoggedQuery(string context)
        {
            // Drains what was logged so far, so the lines read after the call come only from it.
            TestSupport.LogLines();
            InstallUtils.LaunchRedirector(context);
            // LastOrDefault yields null when the call logged no query line.
            string query = TestSupport.LogLines().LastOrDefault(line => line.Contains(QueryMarker));
            return query == null ? null : query.Substring(query.IndexOf(QueryMarker) + QueryMarker.Length);
        }

        [Fact]
        public void LaunchRedirectorBuildsItsQueryFromTheProductData()
        {
            // The first product instance has an empty SKUNumber; the expected PNumber AB12 comes
            // from the second, without its "#XYZ" part.
            UseWmiData(@"<wmi>
  <namespace name=""root\cimv2"">
    <Win32_ComputerSystemProduct SKUNumber="""" />
    <Win32_ComputerSystemProduct SKUNumber=""AB12#XYZ"" />
  </namespace>
  <namespace name=""root\wmi"">
    <MS_SystemInformation SystemFamily=""103C_5336ANXYZ"" SystemSKU=""SYS1"" SystemProductName=""Book Pro 14"" />
  </namespace>
</wmi>");
            TestSupport.UseCulture("pt-BR", "pt-BR");
            Program.isHPMachine = true;
            // From pt-BR come Country=BR and Lang=pt; in the context, spaces become "+" and "&"
            // becomes %26.
            Assert.Equal("?PNumber=AB12&PName=Book+Pro+14&PL=AN&Country=BR&Lang=pt&Context=tray+%26+help", LoggedQuery("tray & help"));
            // An empty context is expected to log no query.
            Assert.Null(LoggedQuery(""));
        }

        [Fact]
        public void LaunchRedirectorFallsBackToSystemSkuAndSendsNoFamilyOffVendorMachines()
        {
            // The product instance has no SKUNumber, so it reads null and the expected PNumber
            // comes from SystemSKU instead.
            UseWmiData(@"<wmi>
  <namespace name=""root\cimv2""><Win32_ComputerSystemProduct /></namespace>
  <namespace name=""root\wmi"">
    <MS_SystemInformation SystemFamily=""103C_5336ANXYZ"" SystemSKU=""#SYSTEMSKU12"" SystemProductName=""Book"" />
  </namespace>
</wmi>");
            TestSupport.UseCulture("en-US", "en-US");
            // With isHPMachine false, PL is expected to be empty even though the family is the
            // same.
            Program.isHPMachine = false;
            Assert.Equal("?PNumber=%23SYSTEMSKU&PName=Book&PL=&Country=US&Lang=en&Context=tray", LoggedQuery("tray"));
            TestSupport.UseCulture("zh-SG", "zh-SG");
            // zh-SG is expected to give the same US and en values as en-US.
            Assert.Equal("?PNumber=%23SYSTEMSKU&PName=Book&PL=&Country=US&Lang=en&Context=tray", LoggedQuery("tray"));
        }
    }
}
