/*
 * Sends one form-encoded POST with a document and its hash to Url and returns the whole response
 * body read as UTF-8. While it waits, the Parent form, when set, shows a wait cursor that is put
 * back even if the request throws. Url has to be set first, because an empty one makes
 * WebRequest.Create throw.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Posts a document and its hash to the web service and returns the answer.
    /// </summary>
    public class ManagerObj
    {
        public Form Parent;
        public string Url = string.Empty;
        /// <summary>
        /// Milliseconds, applied both to getting the response and to each read or write on the
        /// streams; 100000 is 100 seconds.
        /// </summary>
        public int Timeout = 100000;
        public string Proxy = string.Empty;

        public string Service(string document, string hash)
        {
            Cursor cursor = null;
            if (Parent != null)
            {
                cursor = Parent.Cursor;
                Parent.Cursor = Cursors.WaitCursor;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = Timeout;
                request.ReadWriteTimeout = Timeout;
                // A null proxy also bypasses the system default proxy, so an empty Proxy means a
                // direct connection.
                request.Proxy = (Proxy.Length > 0) ? new WebProxy(Proxy) : null;
                // Each value is percent-escaped so an '&' or '=' inside it cannot split the form;
                // a hash of a&b goes out as hash=a%26b.
                byte[] body = Encoding.UTF8.GetBytes("document=" + Uri.EscapeDataString(document) + "&hash=" + Uri.EscapeDataString(hash));
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            finally
            {
                if (Parent != null)
                    Parent.Cursor = cursor;
            }
        }
    }
}
