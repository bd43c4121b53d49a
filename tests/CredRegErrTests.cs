/*
 * Checks how CredRegErr.Message turns an error text from Credential.Register into a repair choice,
 * and which dialog it shows. Each case arms a timer that answers the next modal dialog, then calls
 * Message, which stays in that dialog until the timer closes it. The look callback inspects the
 * form at that moment.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Library;
using Xunit;

namespace Tests
{
    public class CredRegErrTests
    {
        private static CredRegErrFix Message(CredRegErr err, string m, DialogResult answer, Action<Form> look)
        {
            // The timer must be armed before the call, because Message does not return while its
            // dialog is open.
            CredentialTests.Answer(answer, look);
            return err.Message(null, m);
        }

        // the text of a message box, which Mono draws itself
        private static string BoxText(Form form)
        {
            // If the form has no such private field, GetField gives null and the look throws.
            return (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void ARecordThatCouldNotBeLoadedOffersARepair()
        {
            string damaged = "The credential record could not be loaded {Invalid identification}";
            // The same damaged-record text gives Unregister after OK and Ignore after Cancel,
            // while another braced detail gives Update after OK, so the choice rests on both the
            // answer and the detail.
            Assert.Equal(CredRegErrFix.Unregister, Message(new CredRegErr(), damaged, DialogResult.OK, form => { }));
            Assert.Equal(CredRegErrFix.Ignore, Message(new CredRegErr(), damaged, DialogResult.Cancel, form => { }));
            Assert.Equal(CredRegErrFix.Update, Message(new CredRegErr(), "The credential record could not be loaded {Access denied}", DialogResult.OK, form => { }));
        }

        [Fact]
        public void ADisabledCredentialShowsTheDisabledNotice()
        {
            string disabled = "The software could not be validated {Credential \"x\" not active {Disabled}}";
            // Given the three constructor strings, the notice is expected to use the first as
            // caption and to end with the last as activation code; a CredRegErr built without them
            // shows Error and no code.
            CredRegErrFix fix = Message(new CredRegErr("Disabled", string.Empty, "1234"), disabled, DialogResult.OK, form =>
            {
                Assert.Equal("Disabled", form.Text);
                Assert.EndsWith("Activation Code:  1234", BoxText(form));
            });
            Assert.Equal(CredRegErrFix.Ignore, fix);
            Message(new CredRegErr(), disabled, DialogResult.OK, form =>
            {
                Assert.Equal("Error", form.Text);
                Assert.DoesNotContain("Activation Code", BoxText(form));
            });
        }

        [Fact]
        public void AFailedActivationShowsTheErrorMessageForm()
        {
            string refused = "The software could not be activated {RecordInsert refused}";
            CredRegErrFix fix = Message(new CredRegErr(), refused, DialogResult.OK, form =>
            {
                Assert.IsType<FormCredErrMessage>(form);
                // The read-only box must hold the whole message unchanged, braces included.
                Assert.Contains(form.Controls.OfType<TextBox>(), box => box.ReadOnly && box.Text == refused);
            });
            Assert.Equal(CredRegErrFix.Ignore, fix);
        }

        [Fact]
        public void AnUnknownMessageThrows()
        {
            // No answer is armed, so the test expects the throw to come before any dialog is
            // shown.
            Exception e = Assert.Throws<Exception>(() => new CredRegErr().Message(null, "Something else"));
            Assert.Equal("Credential.Register failure {Something else}", e.Message);
        }
    }
}
