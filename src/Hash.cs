/*
 * Helpers that turn strings into lowercase hex MD5 and SHA-1 digests of their UTF-8 bytes,
 * RSA-encrypt or verify with a base64 SubjectPublicKeyInfo key, and DES-encrypt or decrypt to and
 * from base64. Each method creates and disposes its own algorithm object, so calls share no state.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public class Hash
{
    // key of the password kept in PlayerPrefs
    public const string DES_KEY = "3kDmSoK8";

    public static string md5(string input)
    {
        using (MD5 md5Hash = MD5.Create())
        {
            return toHex(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input)));
        }
    }

    public static string sha1(string input)
    {
        using (SHA1 sha1Hash = SHA1.Create())
        {
            return toHex(sha1Hash.ComputeHash(Encoding.UTF8.GetBytes(input)));
        }
    }

    private static string toHex(byte[] data)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < data.Length; i++)
        {
            // Two lowercase hex digits per byte, so MD5 gives 32 characters and SHA-1 gives 40.
            sb.Append(data[i].ToString("x2"));
        }
        return sb.ToString();
    }

    // publicKey: base64 of the X.509 SubjectPublicKeyInfo (as PublicKeyGenerator gives it)
    public static string rsaEncrypt(string data, string publicKey)
    {
        using (RSA rsa = RSA.Create())
        {
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            // PKCS#1 v1.5 padding limits the UTF-8 data to the key size in bytes minus 11; longer
            // data throws, as nothing here catches it.
            byte[] encrypted = rsa.Encrypt(Encoding.UTF8.GetBytes(data), RSAEncryptionPadding.Pkcs1);
            return Convert.ToBase64String(encrypted);
        }
    }

    // signature: base64 of the RSA SHA1 PKCS#1 signature of the message
    public static bool rsaVerifyHash(string message, string signature, string publicKey)
    {
        try
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(message), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }
        catch (FormatException)
        {
            // Bad base64 in the key or signature, or a key that will not import, gives false
            // instead of throwing.
            return false;
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    public static string desEncrypt(string input, string key)
    {
        using (DES des = DES.Create())
        {
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            des.Key = keyBytes;
            // The key's ASCII bytes are both key and IV, so key must be 8 ASCII characters, the
            // DES key and block size; the default CBC mode and PKCS7 padding apply.
            des.IV = keyBytes;
            // Null input is encrypted as an empty string.
            byte[] data = Encoding.UTF8.GetBytes(input ?? string.Empty);
            return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }

    public static string desDecrypt(string input, string key)
    {
        using (DES des = DES.Create())
        {
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            des.Key = keyBytes;
            des.IV = keyBytes;
            byte[] data = Convert.FromBase64String(input);
            return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }
}
