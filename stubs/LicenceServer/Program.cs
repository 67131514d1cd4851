// Stand-in for the licence server behind the program's SOAP clients (Repo2Soap and LicenceServiceSoap).
// It serves SOAP 1.1 over HTTP on 127.0.0.1, on the port given as its first argument, and refuses every
// licence operation: no signature is accepted, nothing is stored, no key is offered and no licence is listed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace LicenceServer
{
    internal static class Program
    {
        private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace REPO2 = "http://tempuri.org/";
        private static readonly XNamespace LICENCES = "http://com.galbedex/";

        // The answer to each operation, keyed by the element that the request body carries
        private static readonly Dictionary<XName, string> g_Answers = new Dictionary<XName, string>
        {
            { REPO2 + "CheckLicenceSignature", "Licence refused: this server accepts no licence" },
            { LICENCES + "Store", "Licence refused: this server stores no licence" },
            { LICENCES + "Initialise", "" },  // the keys that may be used: none
            { LICENCES + "GetAll", "" }  // the licences held: none
        };

        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: LicenceServer <port>");
                return 1;
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Console.Error.WriteLine(e.Message);
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            XElement operation;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                operation = XDocument.Load(reader).Root.Element(SOAP + "Body")?.Elements().FirstOrDefault();
            XElement reply;
            if (operation != null && g_Answers.TryGetValue(operation.Name, out string answer))
            {
                string name = operation.Name.LocalName;
                reply = new XElement(operation.Name.Namespace + (name + "Response"), new XElement(operation.Name.Namespace + (name + "Result"), answer));
                Console.WriteLine(name + ": " + answer);
            }
            else
            {
                context.Response.StatusCode = 500;
                reply = new XElement(SOAP + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Operation not offered: " + operation?.Name));
            }
            XDocument response = new XDocument(new XElement(SOAP + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SOAP), new XElement(SOAP + "Body", reply)));
            byte[] data = new UTF8Encoding(false).GetBytes(response.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
