/*
 * Settings panel control for entering the plugin license key and showing who it is licensed to and
 * when it expires. Loading, saving and cancelling all end in LoadLicense, which rereads the
 * license file from disk, decrypts it through License.SetLicense, and fills the labels from the
 * shared static LicenseObject state. After a valid license is loaded, a LicenseChanged message
 * tells the rest of the plugin to refresh its license display.
 */
using System.Windows;
using System.Windows.Controls;
using VideoOS.Platform;
using System;
using System.Xml;
using VideoOS.Platform.Messaging;
using System.Globalization;
using System.IO;

namespace SyvaNex.Client
{
    /// <summary>
    /// Interaction logic for SyvaNexSettingsPanelControl.xaml
    /// </summary>
    public partial class SyvaNexSettingsPanelControl : UserControl
    {
        /// <summary>
        /// Stored but not read anywhere in this control.
        /// </summary>
        private readonly SyvaNexSettingsPanelPlugin _plugin;
        
        public SyvaNexSettingsPanelControl(SyvaNexSettingsPanelPlugin plugin)
        {
            _plugin = plugin;
            InitializeComponent();
        }

        // To populate the UI control from the values in the saved file. 
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLicense();
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // Ensures the license folder exists, because SaveLicense opens the file for writing
            // without creating the directory.
            Util.CheckandCreateFolder();
            // An empty text box does not erase the license, because SaveLicense then rewrites the
            // key already in the file.
            Util.SaveLicense(textBoxLicense.Text);

            LoadLicense();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel discards the typed key simply by reloading, since LoadLicense clears the text
            // box.
            LoadLicense();
        }

        private void LoadLicense()
        {
            //Clear the license text box
            textBoxLicense.Text = string.Empty;

            //Check if license file exist
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA\\SyvaNex\\License.xml"))
            {
                //Read the license file
                try
                {
                    // The expiry label uses the current culture's short date pattern.
                    DateTimeFormatInfo dateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;

                    //Read the exisitng license file
                    XmlDocument doc = new XmlDocument();
                    // Reached only when the file exists; if it is missing, the labels keep
                    // whatever they last showed.
                    doc.Load(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA\\SyvaNex\\License.xml");

                    //Access node
                    XmlNode node = doc.DocumentElement.SelectSingleNode("/Settings/LicenseKey");

                    // A missing LicenseKey node makes node null, so this throws and the catch
                    // below shows the invalid-license labels.
                    if (!string.IsNullOrEmpty(node.InnerText))
                    {
                        //Decrypt and check the license
                        License.SetLicense(node.InnerText);

                        // SetLicense sets IsValid to false for an expired key, so an expired
                        // license also falls through to the "Invalid License" labels and sends no
                        // message.
                        if (LicenseObject.IsValid == true)
                        {
                            labelLicensedTo.Content = LicenseObject.LicensedTo;

                            if (!LicenseObject.IsExpired)
                            {
                                labelLicenseExpiry.Content = LicenseObject.Expiry.ToLocalTime().ToString(dateTimeFormat.ShortDatePattern);
                            }
                            else
                            {
                                labelLicenseExpiry.Content = "License Expired";
                            }

                            //To notice the plugin the license is valid and update the top license valid/expired timestamp on UI level
                            Message message = new Message(SyvaNexDefinition.LicenseChanged);
                            // Sent only on the valid path, so listeners are not notified when a
                            // license becomes invalid or expired.
                            EnvironmentManager.Instance.SendMessage(message);
                        }
                        else
                        {
                            labelLicensedTo.Content = "Invalid License";
                            labelLicenseExpiry.Content = string.Empty;
                        }
                    }
                    else
                    {
                        labelLicensedTo.Content = "Invalid License";
                        labelLicenseExpiry.Content = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    labelLicensedTo.Content = "Invalid License";
                    labelLicenseExpiry.Content = string.Empty;
                    // Any failure to read, parse or decrypt the file is logged and shown as an
                    // invalid license instead of being thrown to the UI.
                    EnvironmentManager.Instance.Log(true, "SyvaNex - LoadLicense", ex.Message);
                }
            }

        }
    }
}
