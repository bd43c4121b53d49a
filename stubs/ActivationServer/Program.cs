// A stand-in for the activation web service, a licence server of the maker's that can't be had here.
// It always refuses: a RecordRead gets its record back marked disabled, any other command an Error.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace ActivationServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string prefix = (args.Length > 0) ? args[0] : "http://127.0.0.1:8731/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Activation stand-in listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string form = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string answer = Answer(Field(form, "document"));
                Console.WriteLine("hash " + Field(form, "hash") + ": " + answer);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        // a field of a posted form, decoded
        static string Field(string form, string name)
        {
            foreach (string pair in form.Split('&'))
            {
                if (pair.StartsWith(name + "="))
                    return Uri.UnescapeDataString(pair.Substring(name.Length + 1).Replace('+', ' '));
            }
            return string.Empty;
        }

        static string Answer(string document)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(document);
                string gate = doc["Data"]["Gate"].GetAttribute("Data");
                string command = doc["Data"]["Command"].GetAttribute("Data");
                if (command == "RecordRead")
                {
                    XmlElement table = doc["Data"]["Parameter"]["Record"]["Table"];
                    return "<Data><Record><Table Name=\"" + SecurityElement.Escape(table.GetAttribute("Name")) + "\">"
                        + "<MyGuid Data=\"" + SecurityElement.Escape(table["MyGuid"].GetAttribute("Data")) + "\" />"
                        + "<IsDisabled Data=\"true\" /></Table></Record></Data>";
                }
                return Error(command + " refused for gate \"" + gate + "\" by the activation stand-in");
            }
            catch (Exception e)
            {
                return Error("The document could not be read {" + e.Message + "}");
            }
        }

        static string Error(string message)
        {
            return "<Data><Error Data=\"" + SecurityElement.Escape(message) + "\" /></Data>";
        }
    }
}
