// Game-server stand-in: the signature of the game server's replies: RSA SHA1 PKCS#1 with the stand-in's own key, base64, as "|signature|json".
// The requests' checksums are RSA-encrypted md5s of their fields, opened with the same key.
using System;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    public static class Signer
    {
        static readonly RSA Key = CreateKey();

        static RSA CreateKey()
        {
            RSA rsa = RSA.Create();
            rsa.ImportFromPem(ServerKey.PrivateKeyPem);
            return rsa;
        }

        public static string SignedReply(string json)
        {
            lock (Key)
            {
                byte[] sig = Key.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                return "|" + Convert.ToBase64String(sig) + "|" + json;
            }
        }

        // checksum = rsaEncrypt(md5(text)): true when it opens to the md5 of the text the server puts together itself
        public static bool ChecksumMatches(string checksum, string text)
        {
            try
            {
                byte[] plain;
                lock (Key) plain = Key.Decrypt(Convert.FromBase64String(checksum ?? ""), RSAEncryptionPadding.Pkcs1);
                return Encoding.UTF8.GetString(plain) == Md5(text);
            }
            catch (FormatException) { return false; }
            catch (CryptographicException) { return false; }
        }

        public static string Md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
