// Stand-in for Exyll Base64Encoder: a lenient base64 decode (URL-safe '-' and '_', missing padding, stray whitespace).
using System;
using System.Text;

namespace Exyll
{
    public static class Base64Encoder
    {
        public static byte[] FromBase64String(string text)
        {
            var clean = new StringBuilder(text.Length + 3);
            foreach (var c in text)
            {
                if (c == '-') clean.Append('+');
                else if (c == '_') clean.Append('/');
                else if (c != '=' && !char.IsWhiteSpace(c)) clean.Append(c);
            }
            while (clean.Length % 4 != 0) clean.Append('=');
            return Convert.FromBase64String(clean.ToString());
        }
    }
}
