/*
 * Encrypts a string with Blowfish using PKCS7 padding and returns the ciphertext as Base64. The
 * key is the embedded constant's characters in reverse order, encoded as UTF-8.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.Linq;
using System.Text;

namespace PowerPointConverter4Quamefen
{
    public class ApiPasswordEncryptor
    {
        private const string SecretKey = @"SECRET_KEY_PLACEHOLDER";
        private static readonly BufferedBlockCipher blowfish
            = new PaddedBufferedBlockCipher(new BlowfishEngine(), new Pkcs7Padding());
        private static readonly Encoding ByteEncoding = Encoding.UTF8;

        public static string Encrypt(string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            var secretKeyReverse = new string(SecretKey.Reverse().ToArray());
            // The one shared cipher instance is set up again for encryption on every call, before
            // DoFinal pads and encrypts the whole input.
            blowfish.Init(true, new KeyParameter(ByteEncoding.GetBytes(secretKeyReverse)));
            return Convert.ToBase64String(blowfish.DoFinal(ByteEncoding.GetBytes(value)));
        }
    }
}
