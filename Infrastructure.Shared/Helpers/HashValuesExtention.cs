/*
 * Turns a string into the lowercase hex SHA-512 of its UTF-8 bytes, always 128 characters; null
 * input throws.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Infrastructure.Shared.Helpers
{
    public static class HashValuesExtention
    {
        public static string CreateSHA512(this string strData)
        {
            return SHA512.HashData(Encoding.UTF8.GetBytes(strData))
                             .Aggregate("", (current, x) => current + $"{x:x2}");
        }
    }
}
