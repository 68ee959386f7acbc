/*
 * Encrypts and decrypts strings with TripleDES, using the MD5 hash of a fixed key string as the
 * key and producing and reading Base64 text. Decrypt returns its input unchanged when that input
 * is not valid Base64 or fails to decrypt. AutoEncrypt relies on this: if decrypting a string
 * gives it back as is, the string is treated as plain text, encrypted and reported in a message
 * box.
 */
using System;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
    #region EG_ENCRYPT*************************************************************************

    /// <summary>  
    /// classe d'encryptage avec triple DES provider et KEY
    /// ********************************************************
    /// new()  
    /// AutoEncrypt(chaine)
    /// encrypt(chaine)
    /// decrypt(chaine)  
    /// </summary>   
    internal class ClassEdGeEncrypt
    {
        public ClassEdGeEncrypt()
        {
        }

        /// <summary>
        /// Static and set once when the type initializes; Encrypt and Decrypt hash it again on
        /// every call.
        /// </summary>
        static string key { get; set; } = hashkey();

        public string AutoEncrypt(string chaine)
        {
            string dechaine = Decrypt(chaine);
            string enchaine = Encrypt(dechaine);
            // An already encrypted input comes back unchanged, so running this twice on the same
            // stored value encrypts it only once.
            if (chaine == dechaine)
            {
                chaine = enchaine;
                MessageBox.Show("Par sécurité, la chaine a été encryptée");
            }

            return chaine;
        }



        static string hashkey()
        {
            string KeyString = "ENCRYPTION_KEY_PLACEHOLDER";
            return KeyString;
        }

        /// <summary>  
        /// Encrypt a string using dual encryption method. Return a encrypted cipher Text  
        /// </summary>  
        /// <param name="text">The string to encrypt</param>  
        /// <returns></returns>  
        public string Encrypt(string text)
        {


            using (MD5CryptoServiceProvider md5provider = new MD5CryptoServiceProvider())
            {
                using (TripleDESCryptoServiceProvider tdesprovider = new TripleDESCryptoServiceProvider())
                {
                    // MD5 yields 16 bytes, a valid TripleDES key length. ECB with PKCS7 pads the
                    // data, e.g. 5 UTF-8 bytes become one 8-byte block, which gives 12 Base64
                    // characters.
                    tdesprovider.Key = md5provider.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                    tdesprovider.Mode = CipherMode.ECB;
                    tdesprovider.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform cTransform = tdesprovider.CreateEncryptor())
                    {
                        // A null text throws here uncaught, unlike in Decrypt.
                        byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(text);
                        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
                    }
                };
            }
        }

        /// <summary>  
        /// DeCrypt a string using dual encryption method. Return a DeCrypted clear string  
        /// </summary>  
        /// <param name="cipher">encrypted string</param>  
        /// <returns></returns>  
        public string Decrypt(string cipher)
        {
            using (MD5CryptoServiceProvider md5provider = new MD5CryptoServiceProvider())
            {
                using (TripleDESCryptoServiceProvider tdesprovider = new TripleDESCryptoServiceProvider())
                {
                    // Must match Encrypt's key, mode and padding exactly; otherwise every cipher
                    // text falls into the catch and is returned unchanged.
                    tdesprovider.Key = md5provider.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                    tdesprovider.Mode = CipherMode.ECB;
                    tdesprovider.Padding = PaddingMode.PKCS7;

                    using(ICryptoTransform cTransform = tdesprovider.CreateDecryptor())
                    {

                        try
                        {
                            // Bad Base64, bad padding after decryption and null input all land in
                            // the catch.
                            byte[] toEncryptArray = Convert.FromBase64String(cipher);

                            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                            return UTF8Encoding.UTF8.GetString(resultArray);
                        }
                        catch
                        {
                            return cipher;
                        }
                    };
                }
            }
        }
    }

    #endregion
}
