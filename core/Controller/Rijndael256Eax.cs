using System.Security.Cryptography;

namespace TordeZo.BuildingAcoustics.Controller
{
    /// <summary>
    /// Block decryption with an AES key of the given size (bits).
    /// </summary>
    public class Rijndael256Eax
    {
        private readonly ICryptoTransform decryptor;

        public Rijndael256Eax(int bits, ref byte[] key)
        {
            var aes = Aes.Create();
            aes.KeySize = bits;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            decryptor = aes.CreateDecryptor();
        }

        /// <summary>Decrypts count bytes (whole 16-byte blocks) of src into dst.</summary>
        public void InvCipher(byte[] src, int srcOffset, int count, byte[] dst, int dstOffset)
        {
            decryptor.TransformBlock(src, srcOffset, count, dst, dstOffset);
        }
    }
}
