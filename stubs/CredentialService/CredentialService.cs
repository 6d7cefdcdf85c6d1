// Stand-in for the Windows Live credential service (Microsoft's sign-in service, which is gone).
// It listens on loopback HTTPS with a test server certificate, requires a client certificate,
// and answers the SOAP GetSLT request with a fresh random token, or with a SOAP fault when the
// sign-in name is empty or has no @. Each token it issues is written to standard output.
// Usage: mono CredentialService.exe <port> <server.pfx> <password>
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace Quasato.Windows.Live.Stubs
{
    /// <summary>
    /// Main accepts loopback TCP connections forever and hands each to the thread pool, where Serve
    /// handles one request per connection. Serve completes the TLS handshake and reads header lines
    /// byte by byte up to the blank line, answering an Expect: 100-continue header with an interim
    /// 100 Continue. It then reads exactly Content-Length body bytes and takes the first bstrID
    /// element as the sign-in name. Any exception, such as a malformed body, is written to standard
    /// error and ends that connection.
    /// </summary>
    static class CredentialService
    {
        static void Main(string[] args)
        {
            X509Certificate2 certificate = new X509Certificate2(args[1], args[2]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Credential service stand-in listening on https://localhost:" + args[0] + "/");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(delegate { Serve(client, certificate); });
            }
        }

        static void Serve(TcpClient client, X509Certificate2 certificate)
        {
            try
            {
                using (client)
                // A client certificate is required; any is taken, as the stand-in keeps no list of
                // registered sites.
                using (SslStream ssl = new SslStream(client.GetStream(), false,
                    delegate(object sender, X509Certificate presented, X509Chain chain, SslPolicyErrors errors) { return presented != null; }))
                {
                    ssl.AuthenticateAsServer(certificate, true, SslProtocols.Tls12, false);
                    if (ssl.RemoteCertificate == null) return;
                    int length = 0;
                    string line;
                    while ((line = ReadLine(ssl)) != string.Empty)
                    {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(line.Substring(15).Trim());
                        else if (line.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                            Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    byte[] body = new byte[length];
                    for (int read = 0; read < length; )
                        read += ssl.Read(body, read, length - read);
                    XmlDocument request = new XmlDocument();
                    request.LoadXml(Encoding.UTF8.GetString(body));
                    XmlNodeList names = request.GetElementsByTagName("bstrID", "*");
                    string name = names.Count > 0 ? names[0].InnerText : string.Empty;

                    string status, reply;
                    if (name.Length == 0 || !name.Contains("@"))
                    {
                        status = "500 Internal Server Error";
                        reply = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>The sign-in name is not valid.</faultstring>" +
                            "<detail><code>0x80048821</code><text>Sign-in name '" + SecurityElement.Escape(name) +
                            "' is empty or has no @.</text></detail></soap:Fault>";
                    }
                    else
                    {
                        byte[] random = new byte[24];
                        using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
                            generator.GetBytes(random);
                        string token = Convert.ToBase64String(random);
                        Console.WriteLine("SLT " + token + " for " + name);
                        status = "200 OK";
                        reply = "<GetSLTResponse xmlns=\"http://schemas.microsoft.com/Passport/SoapServices/CredentialServiceAPI/V1\"><SLT>" +
                            token + "</SLT></GetSLTResponse>";
                    }
                    byte[] content = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                        "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + reply + "</soap:Body></soap:Envelope>");
                    Write(ssl, "HTTP/1.1 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " +
                        content.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(content);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }

        static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
                if (b != '\r') line.Append((char)b);
            return line.ToString();
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
