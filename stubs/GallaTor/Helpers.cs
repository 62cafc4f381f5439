// Stand-in for the GallaTor framework (no registry serves it): the encryption of the start token
// (AES, authenticated by HMAC-SHA256), string formatting and the listing of the application's files.
using System.Globalization;
using System.IO.Abstractions;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace GallaTor.Cryptography
{
    public static class CryptoHelper
    {
        private const int IvLength = 16;
        private const int TagLength = 32;

        /// <summary>Encrypts the value (a string, or JSON for any other type) with a key drawn from the context and the key.</summary>
        public static string Encrypt<TValue, TKey>(TValue value, string context, TKey key)
        {
            byte[] plain = Encoding.UTF8.GetBytes(value as string ?? JsonSerializer.Serialize(value));
            using Aes aes = NewAes(context, key);
            using ICryptoTransform encryptor = aes.CreateEncryptor();
            byte[] body = [.. aes.IV, .. encryptor.TransformFinalBlock(plain, 0, plain.Length)];
            return Convert.ToBase64String([.. body, .. Tag(aes.Key, body)]);
        }

        /// <summary>Null when the cipher does not open with this context and key.</summary>
        public static TResult? Decrypt<TResult, TKey>(string cipher, string context, TKey key)
        {
            try
            {
                byte[] data = Convert.FromBase64String(cipher);
                using Aes aes = NewAes(context, key);
                byte[] body = data.Take(data.Length - TagLength).ToArray();
                if (body.Length <= IvLength || !Tag(aes.Key, body).SequenceEqual(data.Skip(body.Length)))
                {
                    return default;
                }

                aes.IV = body.Take(IvLength).ToArray();
                using ICryptoTransform decryptor = aes.CreateDecryptor();
                string text = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(body, IvLength, body.Length - IvLength));
                return text is TResult result ? result : JsonSerializer.Deserialize<TResult>(text);
            }
            catch (FormatException)
            {
                return default;
            }
        }

        private static Aes NewAes<TKey>(string context, TKey key)
        {
            Aes aes = Aes.Create();
            using SHA256 sha = SHA256.Create();
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes($"{context}|{key}"));
            return aes;
        }

        private static byte[] Tag(byte[] key, byte[] body)
        {
            using HMACSHA256 hmac = new(key);
            return hmac.ComputeHash(body);
        }
    }
}

namespace GallaTor.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Fills the named placeholders, in their order, with the arguments in the invariant culture.</summary>
        public static string ToFormatInvariant(this string format, params object?[] args)
        {
            int index = 0;
            return Regex.Replace(format, @"\{[^{}]+\}", m => index < args.Length ? Convert.ToString(args[index++], CultureInfo.InvariantCulture) ?? "" : m.Value);
        }
    }
}

namespace GallaTor.Update
{
    public sealed record StartToken(int ApplicationId, string GenericPassword);

    public static class UpdateHelper
    {
        /// <summary>The files of the application folder.</summary>
        public static IFileInfo[] ListApplicationFiles(IDirectoryInfo location) => location.GetFiles();
    }
}
