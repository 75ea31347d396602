/*
 * Encrypts or decrypts byte arrays with AES-128 in counter mode. The constructor builds an ECB
 * encryptor and copies the 8-byte nonce into the front of the counter block. runCipher XORs each
 * byte with keystream from getCipherByte, which refills a 16-byte queue through runAES; runAES
 * encrypts the counter and then advances it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace alvoLin
{
    class AESCTREncryptor
    {
        private ICryptoTransform aesEncryptor;
        public byte[] ivec = new byte[blockSizeInBytes];
        private Queue<byte> ebuffer = new Queue<byte>();

        private static short blockSizeInBytes = 16;
        private static short blockSizeInBits = 128;

        public AESCTREncryptor(byte[] keyIn, byte[] nonceIn)
        {
            if (keyIn.Length != blockSizeInBytes)
                throw new CryptographicException("Only 128 bit keys supported");
            if (nonceIn.Length != blockSizeInBytes / 2)
                throw new CryptographicException("Only 64 bit nonces supported");

            AesManaged myAes = new AesManaged();
            myAes.KeySize = blockSizeInBits;
            myAes.Mode = CipherMode.ECB;
            myAes.Padding = PaddingMode.None;
            myAes.Key = keyIn;
            aesEncryptor = myAes.CreateEncryptor();

            Array.Copy(nonceIn, 0, ivec, 0, nonceIn.Length);
        }

        /// <summary>
        /// Applying this twice with the same key, nonce and stream position restores the input. The
        /// position persists between calls, so a 20-byte call uses two blocks and leaves 12
        /// keystream bytes for the next call.
        /// </summary>
        public byte[] runCipher(byte[] inStream)
        {
            int len = inStream.Length;
            byte[] outStream = new byte[len];

            for (int i = 0; i < len; i++)
            {
                outStream[i] = (byte)(inStream[i] ^ getCipherByte());
            }
            return outStream;
        }

        private byte getCipherByte()
        {
            lock (ebuffer)
            {
                if (ebuffer.Count == 0)
                {
                    runAES();
                }
                return ebuffer.Dequeue();
            }
        }

        private void runAES()
        {
            byte[] bytes = new byte[blockSizeInBytes];
            aesEncryptor.TransformBlock(ivec, 0, blockSizeInBytes, bytes, 0);
            ebuffer = new Queue<byte>(bytes);
            incCounter();
        }

        private void incCounter()
        {
            lock (ivec)
            {
                byte overflow = 0;
                // Only bytes 15 down to 8 form the counter, and the carry moves leftward: ...00 FF
                // becomes ...01 00, while the nonce half never changes.
                for (int i = blockSizeInBytes - 1; i >= blockSizeInBytes / 2; i--)
                {
                    overflow = ivec[i];
                    overflow++;
                    ivec[i] = overflow;
                    if (ivec[i] != 0)
                        break;
                }
            }
        }
    }
}
