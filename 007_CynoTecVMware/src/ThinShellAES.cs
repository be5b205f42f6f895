using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CynoTecVMware
{
    // Encrypt Password using RijndaelManaged
    internal class ThinShellAES
    {
        private static readonly byte[] Key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] IVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private ICryptoTransform encryptor, decryptor;
        private UTF8Encoding encoder;

        public ThinShellAES()
        {
            RijndaelManaged rm = new RijndaelManaged();
            this.encryptor = rm.CreateEncryptor(Key, IVector);
            this.decryptor = rm.CreateDecryptor(Key, IVector);
            this.encoder = new UTF8Encoding();
        }

        public string Encrypt(string unencrypted)
        {
            // Text is encoded as UTF-8 before encryption and returned as Base64. Decrypt reverses
            // both steps and throws on input that is not Base64 or does not decrypt.
            return Convert.ToBase64String(Encrypt(encoder.GetBytes(unencrypted)));
        }

        public string Decrypt(string encrypted)
        {
            return encoder.GetString(Decrypt(Convert.FromBase64String(encrypted)));
        }

        public byte[] Encrypt(byte[] buffer)
        {
            return Transform(buffer, encryptor);
        }

        public byte[] Decrypt(byte[] buffer)
        {
            return Transform(buffer, decryptor);
        }

        protected byte[] Transform(byte[] buffer, ICryptoTransform transform)
        {
            MemoryStream stream = new MemoryStream();

            using (CryptoStream cs = new CryptoStream(stream, transform, CryptoStreamMode.Write))
            {
                // The CryptoStream must be disposed before ToArray, because disposing writes the
                // final padded block. With the default 16-byte block, 5 bytes of input give 16
                // bytes of output and 16 give 32.
                cs.Write(buffer, 0, buffer.Length);
            }

            return stream.ToArray();
        }
    }
}
