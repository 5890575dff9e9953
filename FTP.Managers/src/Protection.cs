/*
 * Encrypts and decrypts strings with Rijndael in CBC mode and returns Base64 text. The key comes
 * from a passphrase and salt through PasswordDeriveBytes, and the IV comes from a string. Decrypt
 * needs the same passphrase, salt, hash name, iterations, IV and key size that Encrypt used, or it
 * fails or yields other text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FTP.Managers
{
    public static class Protection
    {
        public static string Passphrase()
        {
            return "k7Vq!pZ2#wRf9LmX";
        }

        public static string Salt()
        {
            return "t4Hs8Qe1Yb6Nc3Ju";
        }

        public static string Vector()
        {
            return "G5dW2xK9rP7mB1zT";
        }

        public static string Encrypt(string text, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            using (var aes = CreateAlgorithm(passPhrase, salt, hashAlgorithm, iterations, initVector, keySize))
            using (var output = new MemoryStream())
            {
                // The CryptoStream is disposed before output is read, which flushes the final
                // padded block into output.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    crypto.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string text, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            using (var aes = CreateAlgorithm(passPhrase, salt, hashAlgorithm, iterations, initVector, keySize))
            using (var input = new MemoryStream(Convert.FromBase64String(text)))
            using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(crypto, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm(string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            var password = new PasswordDeriveBytes(passPhrase, Encoding.ASCII.GetBytes(salt), hashAlgorithm, iterations);
            var aes = new RijndaelManaged { Mode = CipherMode.CBC };
            // keySize is in bits, so 256 takes 32 derived bytes.
            aes.Key = password.GetBytes(keySize / 8);
            // The IV string is taken byte for byte as ASCII, so it must give exactly 16 bytes, the
            // default block size. Any other length makes the setter throw.
            aes.IV = Encoding.ASCII.GetBytes(initVector);
            return aes;
        }
    }
}
