/*
 * Derives a DES key and IV from a password, salt and iteration count with PasswordDeriveBytes
 * using MD5, then builds one encryptor and one decryptor that every later call reuses. Encrypt
 * turns UTF-8 text into base64 ciphertext, and Decrypt reverses that. Any failure in setup,
 * encryption or decryption is rethrown as a SecurityException that carries the inner message. The
 * constructor runs Init, so both transforms exist before Encrypt or Decrypt can be called.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
    public class CryptoLibrary
    {
        private ICryptoTransform encryptor;
        private ICryptoTransform decryptor;

        private UTF8Encoding encoder = new UTF8Encoding();

        public CryptoLibrary(char[] pass, byte[] salt, int iterations)
        {
            Init(pass, salt, iterations);
        }

        private void Init(char[] pass, byte[] salt, int iterations)
        {
            try
            {
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(encoder.GetBytes(new string(pass)), salt, "MD5", iterations);
                // Successive GetBytes calls continue one derived stream: the first 8 bytes become
                // the DES key and the next 8 the IV. Swapping or resizing these calls changes both
                // values, so text encrypted before the change can no longer be decrypted.
                byte[] key = pdb.GetBytes(8);
                byte[] iv = pdb.GetBytes(8);

                var des = new DESCryptoServiceProvider();
                des.Key = key;
                des.IV = iv;

                encryptor = des.CreateEncryptor();
                decryptor = des.CreateDecryptor();
            }
            catch (Exception e)
            {
                throw new System.Security.SecurityException("Could not initialize CryptoLibrary: " + e.Message);
            }
        }

        public string Encrypt(string str)
        {
            try
            {
                byte[] raw = encoder.GetBytes(str);
                byte[] encrypted;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(raw, 0, raw.Length);
                        // Writes the padded last block; without it, ToArray on the next line would
                        // miss the tail of the ciphertext.
                        cryptoStream.FlushFinalBlock();
                        encrypted = memoryStream.ToArray();
                    }
                }
                return Convert.ToBase64String(encrypted);
            }
            catch (Exception e)
            {
                throw new System.Security.SecurityException("Could not encrypt: " + e.Message);
            }
        }

        public string Decrypt(string str)
        {
            try
            {
                byte[] encrypted = Convert.FromBase64String(str);
                byte[] raw;
                int total = 0;
                using (MemoryStream memoryStream = new MemoryStream(encrypted))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        // With block padding, plaintext is never longer than ciphertext, so the
                        // ciphertext length is enough room. For example, 11 bytes of text pad to
                        // 16 bytes of ciphertext (24 base64 chars), the buffer gets 16 bytes, and
                        // total ends at 11.
                        raw = new byte[encrypted.Length];
                        int read;
                        // Read may return fewer bytes than asked for, so it loops until the stream
                        // is exhausted or the buffer is full.
                        while (total < raw.Length && (read = cryptoStream.Read(raw, total, raw.Length - total)) > 0)
                            total += read;
                    }
                }
                // Decodes only the bytes actually read, so the unused padding room at the end of
                // raw is ignored.
                return encoder.GetString(raw, 0, total);
            }
            catch (Exception e)
            {
                throw new System.Security.SecurityException("Could not decrypt: " + e.Message);
            }
        }

    }
}
