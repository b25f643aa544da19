// Stand-in for the patch download server (not part of LPU): serves the files of a folder over HTTP on
// this machine, and each *.manifest.xml signed, as the real server publishes its manifests.
// Usage: PatchServer.exe <folder> <http://127.0.0.1:PORT/> <private key file>
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

class PatchServer
{
    static void Main(string[] args)
    {
        string folder = Path.GetFullPath(args[0]);
        RSACryptoServiceProvider key = new RSACryptoServiceProvider();
        key.FromXmlString(File.ReadAllText(args[2]));

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(args[1]);
        listener.Start();
        Console.WriteLine("Serving {0} at {1}", folder, args[1]);

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Serve(context, folder, key);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0}: {1}", context.Request.Url, e.Message);
            }
            context.Response.Close();
        }
    }

    static void Serve(HttpListenerContext context, string folder, RSA key)
    {
        // Empty segments are tolerated, since LPU may ask for ServerPath + "/" + path.
        string[] segments = context.Request.Url.AbsolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        string path = Path.Combine(folder, Uri.UnescapeDataString(string.Join("/", segments)));
        HttpListenerResponse response = context.Response;
        Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.UserAgent);
        if (segments.Length == 0 || !File.Exists(path))
        {
            response.StatusCode = (int)HttpStatusCode.NotFound;
            return;
        }

        byte[] body = path.EndsWith(".manifest.xml", StringComparison.OrdinalIgnoreCase) ? Sign(path, key) : File.ReadAllBytes(path);
        response.ContentLength64 = body.Length;
        response.Headers[HttpResponseHeader.LastModified] = File.GetLastWriteTimeUtc(path).ToString("R");
        if (context.Request.HttpMethod != "HEAD")
        {
            response.OutputStream.Write(body, 0, body.Length);
        }
    }

    // An enveloped XML-DSig signature of the whole document, appended to its root element.
    static byte[] Sign(string path, RSA key)
    {
        XmlDocument doc = new XmlDocument();
        doc.PreserveWhitespace = true;
        doc.Load(path);

        SignedXml signedXml = new SignedXml(doc);
        signedXml.SigningKey = key;
        Reference reference = new Reference(string.Empty);
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signedXml.AddReference(reference);
        signedXml.ComputeSignature();
        doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));

        using (MemoryStream stream = new MemoryStream())
        {
            doc.Save(stream);
            return stream.ToArray();
        }
    }
}
