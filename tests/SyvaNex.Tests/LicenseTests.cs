/*
 * Saves licence keys through Util, reads them back from License.xml and judges them with
 * License.SetLicense. The constructor keeps the file's earlier text and Dispose writes it back, or
 * deletes the file when none stood there, so the machine-wide file is left as found. Both tests
 * use the same file and rely on xUnit running one class's tests one after another.
 */
using System;
using System.IO;
using System.Xml;
using SyvaNex.Client;
using Xunit;

namespace SyvaNex.Tests
{
    // The settings panel's Save, then the key read back as both panels read it. License.xml is the
    // plug-in's own file, so whatever stood there before is put back afterwards.
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// A fixed path under the common application data folder, not a temp folder, which is why
        /// its contents are saved and restored around each test.
        /// </summary>
        private static readonly string LicenseFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GALLENIA", "SyvaNex", "License.xml");

        private readonly string _savedLicense;

        public LicenseTests()
        {
            if (File.Exists(LicenseFile))
                _savedLicense = File.ReadAllText(LicenseFile);
        }

        public void Dispose()
        {
            if (_savedLicense != null)
                File.WriteAllText(LicenseFile, _savedLicense);
            else
                File.Delete(LicenseFile);
        }

        private static string ReadStoredKey()
        {
            var doc = new XmlDocument();
            doc.Load(LicenseFile);
            // Expects a Settings root with a LicenseKey child; a file of another shape makes
            // SelectSingleNode give null and this line throw.
            return doc.DocumentElement.SelectSingleNode("/Settings/LicenseKey").InnerText;
        }

        [Fact]
        public void A_saved_key_that_is_not_a_licence_leaves_the_plugin_unlicensed()
        {
            Util.CheckandCreateFolder();
            Util.SaveLicense("not-a-licence-key");
            // The opposite state is set first, so the asserts show that SetLicense itself reset
            // both fields for a bad key.
            LicenseObject.IsValid = true;
            LicenseObject.LicensedTo = "Someone";

            License.SetLicense(ReadStoredKey());

            Assert.False(LicenseObject.IsValid);
            Assert.Equal("License Invalid", LicenseObject.LicensedTo);
        }

        [Fact]
        public void Saving_an_empty_field_keeps_the_stored_key()
        {
            Util.CheckandCreateFolder();
            Util.SaveLicense("stored-key");

            // SaveLicense must treat an empty key as no change and leave the earlier key in the
            // file.
            Util.SaveLicense(string.Empty);

            Assert.Equal("stored-key", ReadStoredKey());
        }
    }
}
