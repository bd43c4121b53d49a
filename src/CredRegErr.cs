/*
 * Sorts a credential registration error message by keyword matching, shows the user a matching
 * dialog, and returns a recovery choice. Optional disabled texts, set through the constructor,
 * replace the default caption and body when the credential is reported inactive. Messages that
 * match no known pattern are rethrown as exceptions.
 */
using System;
using System.Windows.Forms;

namespace Library {
	public class CredRegErr {
		public string DisabledHead = string.Empty;
		public string DisabledBody = string.Empty;
		public string DisabledCode = string.Empty;
		public CredRegErr() {}
		public CredRegErr(string DisabledHead, string DisabledBody, string DisabledCode) {
			this.DisabledHead = DisabledHead;
			this.DisabledBody = DisabledBody;
			this.DisabledCode = DisabledCode;
		}
		public CredRegErrFix Message(Form Parent, string m) {
			CredRegErrFix r = CredRegErrFix.Ignore;
			// All three words must appear as case-sensitive substrings, in any order; branches are
			// checked top to bottom, so the first match wins.
			if (m.IndexOf("credential") != -1 && m.IndexOf("not") != -1 && m.IndexOf("loaded") != -1) {
				if (m.IndexOf("Invalid identification") != -1) {
					string caption = "Error";
					string text = "Your activation record has been damaged.\r\n\r\nClick OK to reactivate or Cancel to exit.";
					if (MessageBox.Show(Parent, text, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK) {
						// Only OK changes the result; Cancel leaves Ignore.
						r = CredRegErrFix.Unregister;
					}
				} else {
					string caption = "Error";
					string text = "Your activation record has been damaged.\r\n\r\nClick OK to repair it using internet update\r\nor Cancel to exit.";
					if (MessageBox.Show(Parent, text, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK) {
						r = CredRegErrFix.Update;
					}
				}
			} else if (m.IndexOf("software") != -1 && m.IndexOf("not") != -1 && m.IndexOf("activated") != -1) {
				string caption = "Error";
				string text = "Software activation could not be completed.  Try again, and if the problem persists, contact your provider.";
				FormCredErrMessage frm = new FormCredErrMessage(caption, text, m);
				frm.ShowDialog(Parent);
			} else if (m.IndexOf("software") != -1 && m.IndexOf("not") != -1 && m.IndexOf("validated") != -1) {
				// Capitalized "Credential" is tested here, apart from the lowercase check in the
				// first branch.
				if (m.IndexOf("Credential") != -1 && m.IndexOf("not active") != -1) {
					string caption = "Error";
					string text = "Your software has been disabled.\r\n\r\nPlease contact your provider.";
					if (DisabledHead.Length > 0) {
						caption = DisabledHead;
					}
					if (DisabledBody.Length > 0) {
						text = DisabledBody;
					}
					// The code is appended even when the default body is kept.
					if (DisabledCode.Length > 0) {
						text = text + "\r\n\r\nActivation Code:  " + DisabledCode;
					}
					MessageBox.Show(Parent, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				} else {
					string caption = "Error";
					string text = "Software activation could not be validated.  Try again, and if the problem persists, contact your provider.";
					FormCredErrMessage frm = new FormCredErrMessage(caption, text, m);
					frm.ShowDialog(Parent);
				}
			} else {
				// Messages matching no branch throw instead of returning Ignore.
				throw new Exception("Credential.Register failure {" + m + "}");
			}
			// Only the first branch can return anything but Ignore.
			return r;
		}
	}
	public enum CredRegErrFix {
		Ignore,
		Unregister,
		Update
	}
}
