using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.IO;

namespace com.norvano.dw.Application.BusinessObjects.Util
{
    /// <summary>
    /// Abstract with a protected constructor, so it is used only through its static members.
    /// </summary>
    public abstract class DwEncryptUtilBO
    {
        /// <summary>
        /// This encrypts the plain text using symmetric key algorithms.
        /// </summary>
        /// <param name="a_strClearText">Plain text i.e. to be encrypted.</param>
        /// <returns>The encrypted text is returned.</returns>
        public static String encrypt(String a_strClearText)
        {
            String strPassKey;

            try
            {
                // This must be the same pass key as in decrypt(), or values written here cannot be
                // read back.
                strPassKey = "<PASS_KEY_PLACEHOLDER>";
                return encrypt(a_strClearText, strPassKey);
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
            finally
            {
                strPassKey = null;
            }
        }

        /// <summary>
        /// This encrypts the plain text using symmetric key algorithms.
        /// </summary>
        /// <param name="a_strClearText">Plain text i.e. to be encrypted.</param>
        /// <param name="a_strKey">Encryption key used.</param>
        /// <returns>The encrypted text is returned.</returns>
        public static String encrypt(String a_strClearText, String a_strKey)
        {
            PasswordDeriveBytes objPwd;
            try
            {
                // Text is encoded as UTF-16 (Encoding.Unicode); decrypt must decode with the same
                // encoding.
                byte[] clearData = System.Text.Encoding.Unicode.GetBytes(a_strClearText);
                // The key and IV come from the pass key and a fixed salt, so the same clear text
                // and pass key always give the same cipher text.
                objPwd = new PasswordDeriveBytes(a_strKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                //) Encrypt the data.
                byte[] encryptedData = encrypt(clearData, objPwd.GetBytes(32), objPwd.GetBytes(16));
                //Return the encrypted data into unreadable string format.
                return Convert.ToBase64String(encryptedData);
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
            finally
            {
                objPwd = null;
            }
        }


        /// <summary>
        /// This decrypts the cipher text using symmetric key algorithms.
        /// </summary>
        /// <param name="a_strClearText">Cipher text i.e. to be decrypted.</param>
        /// <returns>The decrypted text is returned.</returns>
        public static String decrypt(String a_strClearText)
        {
            String strPassKey;

            try
            {
                // This must match the pass key used in encrypt().
                strPassKey = "<PASS_KEY_PLACEHOLDER>";
                return decrypt(a_strClearText, strPassKey);
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
            finally
            {
                strPassKey = null;
            }
        }

        /// <summary>
        /// This decrypts the cipher text using symmetric key algorithms.
        /// </summary>
        /// <param name="a_strCipherText">Cipher text i.e. to be decrypted.</param>
        /// <param name="a_strKey">Decryption key used.</param>
        /// <returns>The decrypted text is returned.</returns>
        public static String decrypt(String a_strCipherText, String a_strKey)
        {
            PasswordDeriveBytes objPwd;
            try
            {
                // Throws FormatException if the text is not valid Base64.
                byte[] encryptedData = Convert.FromBase64String(a_strCipherText);
                // The key and IV are derived exactly as in encrypt: 32 bytes, then 16.
                objPwd = new PasswordDeriveBytes(a_strKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                //) Decrypt the data, returned as unencrypted type.
                byte[] decryptedData = decrypt(encryptedData, objPwd.GetBytes(32), objPwd.GetBytes(16));
                return System.Text.Encoding.Unicode.GetString(decryptedData);
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
            finally
            {
                objPwd = null;
            }
        }



        public static byte[] encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // Create a MemoryStream that is going to hold the
            //encrypted bytes
            MemoryStream ms = new MemoryStream();
            // Create a symmetric algorithm
            Rijndael alg = Rijndael.Create();
            // The key must be 16, 24 or 32 bytes long, and the IV must be 16 bytes to match the
            // block size.
            alg.Key = Key;
            alg.IV = IV;

            // Create a CryptoStream that is going to take
            //raw data and encrypt it
            CryptoStream cs = new CryptoStream(ms,
                alg.CreateEncryptor(), CryptoStreamMode.Write);
            // Use the crypto stream to write the byte array to
            //the memory stream
            cs.Write(clearData, 0, clearData.Length);
            // Close writes the final padded block; the output is rounded up to whole 16-byte
            // blocks, e.g. 10 bytes become 16 and 16 become 32.
            cs.Close();

            // Get the encrypted array of bytes
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        public static byte[] decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // Create a MemoryStream that is going to hold the
            //decrypted bytes
            MemoryStream ms = new MemoryStream();
            // Create a symmetric algorithm
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;

            // Create a CryptoStream that is going to take
            //encrypted data and decrypt it
            CryptoStream cs = new CryptoStream(ms,
                alg.CreateDecryptor(), CryptoStreamMode.Write);
            // Use the crypto stream to write the byte array to
            //the memory stream
            cs.Write(cipherData, 0, cipherData.Length);
            // Close removes the padding; a wrong key or IV usually throws CryptographicException
            // here.
            cs.Close();

            // Get the decrypted array of bytes
            byte[] clearData = ms.ToArray();
            return clearData;
        }


        protected DwEncryptUtilBO()
        {

        }
    }
}
