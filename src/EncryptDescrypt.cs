/*
 * Encrypts and decrypts whole files with Rijndael, using a single string whose UTF-8 bytes serve
 * as both key and IV. GenerateKey produces such a string, and DecryptFile reverses EncryptFile
 * only when it is given the same string. Both file methods stream byte by byte through a
 * CryptoStream that is layered over a FileStream. They let failures surface as exceptions.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Updator
{
    public class EncryptDescrypt
    {
        /// <summary>
        /// Binds to the kernel routine that fills a memory block with zeros.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, int Length);
        public string GenerateKey()
        {
            // 12 random bytes in Base64 make a key of 16 characters: the 16-byte key and IV that EncryptFile and DecryptFile take.
            byte[] keyBytes = new byte[12];
            RandomNumberGenerator.Create().GetBytes(keyBytes);
            return Convert.ToBase64String(keyBytes);
        }

        public void EncryptFile(string inputFile, string outputFile, string skey)
        {

            try
            {
                using (RijndaelManaged rijndael = new RijndaelManaged())
                {
                    // The key's UTF-8 length must be 16, 24 or 32 bytes, and the IV's must be 16
                    // (the default block size), or CreateEncryptor throws. A key from GenerateKey
                    // gives 16 bytes, so AES-128 is used.
                    byte[] key = UTF8Encoding.UTF8.GetBytes(skey);

                    byte[] IV = UTF8Encoding.UTF8.GetBytes(skey);
                    // The output is created or truncated before the transform is built, so a bad
                    // key still leaves an empty output file.
                    using (FileStream fsCrypt = new FileStream(outputFile, FileMode.Create))
                    {
                        using (ICryptoTransform encryptor = rijndael.CreateEncryptor(key, IV))
                        {
                            // Disposing the CryptoStream before fsCrypt writes the final padded
                            // block. With the default PKCS7 padding, a 20-byte input becomes 32
                            // bytes.
                            using (CryptoStream cryptostream = new CryptoStream(fsCrypt, encryptor, CryptoStreamMode.Write))
                            {

                                using (FileStream fsIn = new FileStream(inputFile, FileMode.Open))
                                {
                                    
                                    int data;
                                    while ((data = fsIn.ReadByte()) != -1)
                                    {
                                        cryptostream.WriteByte((byte)data);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true on success; any failure is thrown rather than returned as false.
        /// </summary>
        public bool DecryptFile(string inputFile, string outputFile, string skey)
        {
            try
            {

            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                byte[] key = UTF8Encoding.UTF8.GetBytes(skey);

                    byte[] IV = UTF8Encoding.UTF8.GetBytes(skey);
                
                using (FileStream fsCrypt = new FileStream(inputFile, FileMode.Open))
                    {
                        // A failed decryption can leave a partial output file behind.
                        using (FileStream fsOut = new FileStream(outputFile, FileMode.Create))
                        {
                            using (ICryptoTransform decryptor = rijndael.CreateDecryptor(key, IV))
                            {
                                // A wrong key or altered data usually throws a
                                // CryptographicException when the final block's padding is
                                // checked.
                                using (CryptoStream cryptostream = new CryptoStream(fsCrypt, decryptor, CryptoStreamMode.Read))
                                {
                                    int data;
                                    while ((data = cryptostream.ReadByte()) != -1)
                                    {
                                        fsOut.WriteByte((byte)data);
                                    }
                                }
                            }
                        }

                    }

                }

                return true;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
