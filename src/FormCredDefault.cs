/*
 * Builds a fixed-size modal notice that activation will go over the internet, with a box for the
 * proxy address taken from the given ProxySetup. Only OK writes the edited address back into that
 * same ProxySetup, before ShowDialog returns. A caller reading it afterwards therefore sees the
 * new value after OK and the old one after Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Tells that the software will now be activated over the internet, and asks for the proxy.
    /// </summary>
    public class FormCredDefault : Form
    {
        public FormCredDefault(ProxySetup proxy_setup)
        {
            Text = "Software Activation";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(400, 170);
            Label notice = new Label();
            notice.Text = "Your software will now be activated over the internet.\r\n\r\nClick OK to continue or Cancel to exit.";
            notice.SetBounds(12, 12, 376, 60);
            Label label = new Label();
            label.Text = "Proxy address (empty for a direct connection):";
            label.SetBounds(12, 80, 376, 20);
            TextBox proxy = new TextBox();
            proxy.Text = proxy_setup.Address;
            proxy.SetBounds(12, 100, 376, 20);
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(232, 135, 75, 25);
            // Trim turns an address of only spaces into an empty one, which ManagerObj takes as a
            // direct connection.
            ok.Click += delegate { proxy_setup.Address = proxy.Text.Trim(); };
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(313, 135, 75, 25);
            Controls.AddRange(new Control[] { notice, label, proxy, ok, cancel });
            // Enter performs a click on OK, so it saves the proxy too; Escape acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
