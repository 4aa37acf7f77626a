using System;
using System.IO;
using System.Security.Cryptography;

namespace Lorlerix.Utils
{
    /// <summary>
    /// Encrypts and decrypts whole files with Rijndael (AES) under Key and IV. No key is built in:
    /// the program sets Key and IV before the first call, and without them both calls throw.
    /// </summary>
    public static class RijndaelSimple
    {
        public static byte[] Key { get; set; }
        public static byte[] IV { get; set; }

        public static void EncryptFile(string source, string destination)
        {
            using (RijndaelManaged rijndael = Create())
                Transform(source, destination, rijndael.CreateEncryptor());
        }

        public static void DecryptFile(string source, string destination)
        {
            using (RijndaelManaged rijndael = Create())
                Transform(source, destination, rijndael.CreateDecryptor());
        }

        private static RijndaelManaged Create()
        {
            if (Key == null || IV == null)
                throw new InvalidOperationException("No encryption key has been set");
            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.Key = Key;
            rijndael.IV = IV;
            return rijndael;
        }

        private static void Transform(string source, string destination, ICryptoTransform transform)
        {
            using (transform)
            using (FileStream input = File.OpenRead(source))
            using (FileStream output = new FileStream(destination, FileMode.Create))
            using (CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write))
            {
                input.CopyTo(crypto);
            }
        }
    }
}
