// Stand-in for the whois web service that Form1 asks (whois.asp on port 80). It is not that
// service: it answers from a local registry file so that lookups can run on this machine.
// Usage: mono WhoisStub.exe registry.txt
// Each line of the registry file is a registered name: "name registered registrar expires",
// with dates as yyyy-MM-dd. A name not in the file is answered "no"; one in it is answered
// "registered|registrar|expires" with both dates as dd-mon-yyyy.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace WhoisStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 80);
            listener.Start();
            Console.WriteLine("whois stand-in on 127.0.0.1:80, registry " + args[0]);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StringBuilder request = new StringBuilder();
                    byte[] buffer = new byte[1024];
                    int reads;
                    while (request.ToString().IndexOf("\r\n\r\n") < 0 && (reads = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        request.Append(Encoding.ASCII.GetString(buffer, 0, reads));
                    }
                    Match m = Regex.Match(request.ToString(), @"^GET /whois\.asp\?(?:.*&)?domain=([^& ]*)");
                    string body = m.Success ? Lookup(args[0], Uri.UnescapeDataString(m.Groups[1].Value)) : "error";
                    byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                    byte[] head = Encoding.ASCII.GetBytes((m.Success ? "HTTP/1.0 200 OK" : "HTTP/1.0 404 Not Found")
                        + "\r\nContent-Type: text/plain\r\nContent-Length: " + bodyBytes.Length + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                }
            }
        }

        static string Lookup(string registryFile, string domain)
        {
            foreach (string line in File.ReadAllLines(registryFile))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 4 && string.Equals(f[0], domain, StringComparison.OrdinalIgnoreCase))
                {
                    return WhoisDate(f[1]) + "|" + f[2] + "|" + WhoisDate(f[3]);
                }
            }
            return "no";
        }

        static string WhoisDate(string isoDate)
        {
            DateTime d = DateTime.ParseExact(isoDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return d.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture).ToLowerInvariant();
        }
    }
}
