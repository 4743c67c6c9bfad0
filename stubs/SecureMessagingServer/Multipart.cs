// Part of the stand-in for the secure messaging service: reads a multipart/form-data body.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SecureMessagingServer
{
    public class Multipart
    {
        public string Name;
        public string FileName;
        public byte[] Data;

        public static List<Multipart> Parse(byte[] body, string contentType)
        {
            var parts = new List<Multipart>();
            var boundaryMatch = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
            if (!boundaryMatch.Success)
                return parts;
            var boundary = Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value);
            var position = IndexOf(body, boundary, 0);
            while (position >= 0)
            {
                var start = position + boundary.Length;
                if (start + 2 > body.Length || (body[start] == '-' && body[start + 1] == '-'))
                    break;
                start += 2;
                var next = IndexOf(body, boundary, start);
                if (next < 0)
                    break;
                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                var headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                var dataStart = headerEnd + 4;
                var dataLength = next - 2 - dataStart;
                var data = new byte[Math.Max(dataLength, 0)];
                Array.Copy(body, dataStart, data, 0, data.Length);
                parts.Add(new Multipart
                {
                    Name = Header(headers, "name"),
                    FileName = Header(headers, "filename"),
                    Data = data
                });
                position = next;
            }
            return parts;
        }

        private static string Header(string headers, string field)
        {
            var match = Regex.Match(headers, "[; ]" + field + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
