using System.Security.Cryptography;
using System.Text;
using System;

namespace midaNix.Classes
{
    /// <summary>
    /// TripleDES keyed by the MD5 hash of a passphrase, with ciphertext carried as Base64. Both
    /// directions must keep the same key derivation, mode and padding, or stored ciphertext stops
    /// decrypting.
    /// </summary>
    class Cryptography
    {
        static string passPhrase = "PASSPHRASE_PLACEHOLDER";

        #region Crytography Methods

        public static String EncryptString(String message)
        {

            return EncryptStringWithPhrase(message, passPhrase);
        }

        public static String DecryptString(String message)
        {

            return DecryptStringWithPhrase(message, passPhrase);
        }

        public static String EncryptStringWithPhrase(String Message, String Passphrase)
        {
            byte[] Results = null;
            UTF8Encoding UTF8 = new UTF8Encoding();
            //STEP 1 - Hash the passphrase using MD5
            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, which TripleDES takes as a two-key key.
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));
            //STEP 2 - Specify the TDES properties
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = TDESKey;
            // ECB uses no IV, so the same message and passphrase always give the same ciphertext,
            // and nothing besides the key is needed to decrypt.
            TDESAlgorithm.Mode = CipherMode.ECB;
            // PKCS7 pads to the 8-byte block: a 5-byte message gives 8 bytes of ciphertext (12
            // Base64 chars), an 8-byte one gives 16 (24 chars).
            TDESAlgorithm.Padding = PaddingMode.PKCS7;
            //STEP 3 - Data buffer
            byte[] DataToEncrypt = UTF8.GetBytes(Message);
            //STEP 4 - Perform the operation (encrypt in this case)
            try
            {
                ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
                Results = Encryptor.TransformFinalBlock(
                 DataToEncrypt, 0, DataToEncrypt.Length);
            }
            finally
            {
                //STEP 5 - Clear the buffers
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }
            //STEP 6 - Return the data as a base64 encoded string
            return Convert.ToBase64String(Results);
        }

        public static String DecryptStringWithPhrase(String Message, String Passphrase)
        {

            byte[] Results = null;

            UTF8Encoding UTF8 = new UTF8Encoding();
            //STEP 1 - Hash the passphrase using MD5            
            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));
            //STEP 2 - Specify the TDES properties
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = TDESKey;
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;
            //STEP 3 - Data buffer
            byte[] DataToDecrypt = Convert.FromBase64String(Message);
            //STEP 4 - Perform the operation (Decrypt in this case)
            try
            {
                ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
                Results = Decryptor.TransformFinalBlock(
                 DataToDecrypt, 0, DataToDecrypt.Length);
            }
            finally
            {
                //STEP 5 - clear the buffers
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }
            //STEP 6 - Return the clear text data as a string
            return UTF8.GetString(Results);

        }

        #endregion
    }
}
