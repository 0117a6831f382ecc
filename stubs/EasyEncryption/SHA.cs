// Stand-in for the EasyEncryption package (not served): the SHA-1 of a text's UTF-8 bytes as
// lowercase hex. The portal stand-in checks passwords with the same function.
using System;
using System.Security.Cryptography;
using System.Text;

namespace EasyEncryption
{
    public static class SHA
    {
        public static string ComputeSHA1Hash(string input)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }
    }
}
