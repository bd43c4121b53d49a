/*
 * Runs one registration against the service at the URL given as first argument, or a loopback
 * default, and prints the dialog result. If Register throws, only the exception's text goes to
 * CredRegErr, which picks a repair; of its choices only Unregister is acted on here, by removing
 * the stored record for the same gate and version.
 */
using System;
using System.Windows.Forms;
using Library;

namespace Example
{
    // What a program that uses the library does when it starts: activate, or validate its activation.
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string url = (args.Length > 0) ? args[0] : "http://127.0.0.1:8731/";
            try
            {
                DialogResult result = Credential.Register(url, 30000, "SecurityExample", "ExampleKey", "1.0", "Example", "Activation", true, AppDomain.CurrentDomain.BaseDirectory, string.Empty, null, new CredRecord(), 30, new InitFile(), new ProxySetup(), new StateList());
                Console.WriteLine("Register returned " + result);
            }
            catch (Exception e)
            {
                CredRegErrFix fix = new CredRegErr().Message(null, e.Message);
                Console.WriteLine("Repair chosen: " + fix);
                if (fix == CredRegErrFix.Unregister)
                    Credential.Unregister("SecurityExample", "1.0");
            }
        }
    }
}
