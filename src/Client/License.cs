using System;
using System.Text;
using System.Security.Cryptography;
using VideoOS.Platform;
using System.Globalization;

namespace SyvaNex.Client
{
    /// <summary>
    /// Process-wide license state, filled by License.SetLicense and read by the settings panel.
    /// </summary>
    static class LicenseObject
    {
        internal static bool IsValid { get; set; }
        internal static string LicensedTo { get; set; }
        internal static DateTime Expiry { get; set; }
        /// <summary>
        /// Written only when the identifier field matches, so after a non-matching key it keeps its
        /// earlier value.
        /// </summary>
        internal static bool IsExpired { get; set; }

    }

    class License
    {
        /// <summary>
        /// Extract given license key string
        /// </summary>
        /// <param name="encryptedText">license key string</param>
        /// <returns></returns>
        internal static string Decrypt(string encryptedText)
        {
            try
            {
                string key = "<SECRET_KEY>";
                TripleDESCryptoServiceProvider tripleDESCryptoService = new TripleDESCryptoServiceProvider();
                byte[] byteHash, byteBuff;
                byteHash = Encoding.Unicode.GetBytes(key);
                tripleDESCryptoService.Mode = CipherMode.ECB;
                // The key is the UTF-16 bytes of the key string, two per character. TripleDES
                // accepts only 16- or 24-byte keys, so the string must be 8 or 12 characters long.
                tripleDESCryptoService.Key = byteHash;
                tripleDESCryptoService.Padding = PaddingMode.PKCS7;
                ICryptoTransform transform = tripleDESCryptoService.CreateDecryptor();
                // A space is read back as '+', so a key whose '+' characters became spaces still
                // decodes.
                byteBuff = Convert.FromBase64String(encryptedText.Replace(" ", "+"));
                // Encrypt produces ASCII text, which reads back unchanged as UTF-8.
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(byteBuff, 0, byteBuff.Length));
            }
            catch
            {
                // Any failure, such as bad Base64, wrong padding or a null input, returns an empty
                // string, so callers never see an exception from decryption.
                return "";
            }
        }

        /// <summary>
        /// Must use the same key, mode and padding as Decrypt, or the keys it produces will not be
        /// accepted.
        /// </summary>
        internal static string Encrypt(string plainText)
        {
            string key = "<SECRET_KEY>";
            TripleDESCryptoServiceProvider tripleDESCryptoService = new TripleDESCryptoServiceProvider();
            byte[] byteHash, byteBuff;
            byteHash = Encoding.Unicode.GetBytes(key);
            tripleDESCryptoService.Mode = CipherMode.ECB;
            tripleDESCryptoService.Key = byteHash;
            tripleDESCryptoService.Padding = PaddingMode.PKCS7;
            ICryptoTransform transform = tripleDESCryptoService.CreateEncryptor();
            byteBuff = Encoding.ASCII.GetBytes(plainText);
            return Convert.ToBase64String(transform.TransformFinalBlock(byteBuff, 0, byteBuff.Length));
        }

        /// <summary>
        /// Read the plugin license key and check the plugin license 
        /// </summary>
        /// <param name="licenseKeyString">license key string read from the plugin license file</param>
        internal static void SetLicense(string licenseKeyString)
        {
            try
            {
                //Extract the license, the value should be "abcdefgh|ClientName|dd-mm-yyyy" 
                string[] result = Decrypt(licenseKeyString).Split(new char[] { '|' });
                
                //Check the first "abcdefgh" 8 char encryption key to be valid
                if (result[0] == "<LIC_ID>")
                {
                    LicenseObject.IsValid = true;
                    LicenseObject.LicensedTo = result[1];

                    //Check license expiery date
                    LicenseObject.Expiry = DateTime.ParseExact(result[2], "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);

                    //Check the expiry date have passed the current date
                    if (LicenseObject.Expiry.ToLocalTime() > DateTime.Now.ToLocalTime())
                    {
                        LicenseObject.IsValid = true;
                        LicenseObject.IsExpired = false;
                    }
                    else
                    {
                        LicenseObject.IsValid = false;
                        LicenseObject.IsExpired = true;
                    }
                }
                else
                {
                    //In case the endcryption key is not correct, to display an invalid license
                    LicenseObject.IsValid = false;
                    LicenseObject.LicensedTo = "License Invalid";
                }
            }
            catch (Exception ex)
            {
                //In case the endcryption key is not correct, to display an invalid license
                LicenseObject.IsValid = false;
                // Decryption format errors, missing fields and unparsable dates all end up here
                // alike.
                LicenseObject.LicensedTo = "License Invalid";
                EnvironmentManager.Instance.Log(true, "SyvaNex - SetLicense", ex.Message);
            }
        }
    }
}
