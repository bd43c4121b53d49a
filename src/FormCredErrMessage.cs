/*
 * Builds a fixed-size modal error dialog with the caption as title, the text as a short notice and
 * the detail in a read-only scrolling box, so a long message stays readable and can be copied.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Library {
	/// <summary>
	/// Shows an error notice with the raw error message as its detail.
	/// </summary>
	public class FormCredErrMessage : Form {
		public FormCredErrMessage(string caption, string text, string detail) {
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			ClientSize = new Size(400, 200);
			Label notice = new Label();
			notice.Text = text;
			notice.SetBounds(12, 12, 376, 45);
			TextBox box = new TextBox();
			box.Multiline = true;
			box.ReadOnly = true;
			box.ScrollBars = ScrollBars.Vertical;
			box.Text = detail;
			box.SetBounds(12, 60, 376, 95);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(313, 165, 75, 25);
			Controls.AddRange(new Control[] { notice, box, ok });
			AcceptButton = ok;
			// OK is both accept and cancel button, so Enter and Escape also close the dialog with
			// DialogResult.OK.
			CancelButton = ok;
		}
	}
}
