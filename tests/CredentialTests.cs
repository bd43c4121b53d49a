/*
 * Exercises Credential's registry storage and Register against the real registry and a running
 * ActivationServer process. One StandIn is started for the test class through IClassFixture and
 * killed when the class is done. Tests run one at a time, since they share the registry and answer
 * dialogs through whichever modal form is open. Each test uses its own gate name, and where it
 * writes a record it removes it again with Unregister in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Library;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // the activation stand-in of stubs/, started on a free loopback port
    public class StandIn : IDisposable
    {
        public string Url;
        private Process process;

        public StandIn()
        {
            // Port 0 lets the system choose a free loopback port, which is read and then released
            // so the server can listen on it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            // ActivationServer.exe is expected next to the test assembly and gets the URL as its
            // only argument, the prefix it listens on.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ActivationServer.exe"), Url);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            // The server prints its first line only after its listener has started, so waiting for
            // that line means the first request finds it listening.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // The server loops forever and never exits by itself, so it has to be killed.
            process.Kill();
        }
    }

    // the caller's own credential form, loaded by CredFormLoad: it answers OK once shown
    public class TestCredForm : Form
    {
        /// <summary>
        /// Its parameter types are exactly the seven that CredFormLoad asks GetConstructor for,
        /// which is what lets it be found; the arguments themselves are ignored.
        /// </summary>
        public TestCredForm(CredFormMode mode, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states, CallbackCredFormAction f_action)
        {
            Shown += delegate { DialogResult = DialogResult.OK; };
        }
    }

    /// <summary>
    /// Every test of the class gets the same StandIn, so one server process answers them all.
    /// </summary>
    public class CredentialTests : IClassFixture<StandIn>
    {
        private StandIn stand_in;

        public CredentialTests(StandIn the_stand_in)
        {
            stand_in = the_stand_in;
        }

        /// <summary>
        /// The directory passed is the folder of this assembly; an empty a_name is expected to
        /// bring up FormCredDefault, and this assembly's file name brings up TestCredForm.
        /// </summary>
        internal static DialogResult Register(string the_url, string the_gate, bool validate, string a_name, CredRecord record)
        {
            return Credential.Register(the_url, 10000, the_gate, "Key", "1.0", "Db", "Activation", validate, Path.GetDirectoryName(typeof(TestCredForm).Assembly.Location), a_name, null, record, 30, new InitFile(), new ProxySetup(), new StateList());
        }

        // answers the next modal dialog from a timer on the UI thread, after a look at it
        internal static void Answer(DialogResult answer, Action<Form> look)
        {
            // This is the Windows Forms timer, so Tick runs on the UI thread; the modal dialog's
            // own message loop keeps it ticking every 100 ms while Register or Message blocks.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal)
                    {
                        // Disposing at the first modal form found answers just one dialog; a
                        // second dialog in the same call would need another Answer.
                        timer.Dispose();
                        // Setting DialogResult only closes the dialog after this handler returns,
                        // so look still sees the open form with its title and controls.
                        form.DialogResult = answer;
                        look(form);
                        return;
                    }
                }
            };
            timer.Start();
        }

        [Fact]
        public void RegistryPutThenGetGivesTheRecordBack()
        {
            CredRecord record = new CredRecord();
            record.New();
            try
            {
                Assert.True(Credential.RegistryPut("TestPut", "1.0", record));
                CredRecord back = new CredRecord();
                Assert.True(Credential.RegistryGet("TestPut", "1.0", back));
                // The guid read back must be exactly the one written under the same gate and
                // version.
                Assert.Equal(record.guid, back.guid);
            }
            finally
            {
                Credential.Unregister("TestPut", "1.0");
            }
        }

        [Fact]
        public void UnregisterRemovesTheRecord()
        {
            CredRecord record = new CredRecord();
            record.New();
            Credential.RegistryPut("TestUnregister", "1.0", record);
            Credential.Unregister("TestUnregister", "1.0");
            Assert.False(Credential.RegistryGet("TestUnregister", "1.0", new CredRecord()));
            // Unregister is expected to remove the whole SOFTWARE\TestUnregister branch under
            // HKEY_LOCAL_MACHINE, not only the version key.
            Assert.Null(Registry.LocalMachine.OpenSubKey("SOFTWARE\\TestUnregister"));
        }

        [Fact]
        public void MoveRecordMovesTheValuesAndRemovesTheSource()
        {
            string guid = Guid.NewGuid().ToString();
            // The old record is written by hand under HKEY_CURRENT_USER, so MoveRecord has
            // something to move.
            using (RegistryKey source = Registry.CurrentUser.CreateSubKey("SOFTWARE\\TestMoveOld\\Activate"))
                source.SetValue("MyGuid", guid);
            try
            {
                Credential.MoveRecord(WorkRegType.HKEY_CURRENT_USER, "SOFTWARE\\TestMoveOld\\Activate", "TestMove", "1.0");
                CredRecord record = new CredRecord();
                Assert.True(Credential.RegistryGet("TestMove", "1.0", record));
                Assert.Equal(guid, record.guid);
                // The emptied parent TestMoveOld is expected to be gone as well, not just its
                // Activate key.
                Assert.Null(Registry.CurrentUser.OpenSubKey("SOFTWARE\\TestMoveOld"));
            }
            finally
            {
                Credential.Unregister("TestMove", "1.0");
            }
        }

        [Fact]
        public void RegisterThrowsForARecordThatIsNoGuid()
        {
            CredRecord record = new CredRecord();
            // Guid.TryParse rejects this value, so CredRecord.RegistryGet throws Invalid
            // identification, and Register is expected to wrap that in its load message.
            record.guid = "damaged";
            Credential.RegistryPut("TestDamaged", "1.0", record);
            try
            {
                Exception e = Assert.Throws<Exception>(() => Register(stand_in.Url, "TestDamaged", true, string.Empty, new CredRecord()));
                Assert.Equal("The credential record could not be loaded {Invalid identification}", e.Message);
            }
            finally
            {
                Credential.Unregister("TestDamaged", "1.0");
            }
        }

        [Fact]
        public void ActivationThroughTheCallersFormIsRefused()
        {
            CredRecord record = new CredRecord();
            // With this assembly's file name, TestCredForm answers OK by itself, and the server
            // refuses every command but RecordRead, so the activation is expected to end in the
            // RecordInsert error.
            Exception e = Assert.Throws<Exception>(() => Register(stand_in.Url, "TestActivate", true, Path.GetFileName(typeof(TestCredForm).Assembly.Location), record));
            Assert.Equal("The software could not be activated {RecordInsert refused for gate \"TestActivate\" by the activation stand-in}", e.Message);
            // A fresh guid is expected to have been given to the record during the attempt, yet
            // nothing is stored for the gate.
            Assert.True(Guid.TryParse(record.guid, out _));
            Assert.False(Credential.RegistryGet("TestActivate", "1.0", new CredRecord()));
        }

        [Fact]
        public void ActivationThroughTheDefaultFormCanBeCancelled()
        {
            // The default form is answered with Cancel, and Register is expected to return that
            // Cancel rather than throw, storing nothing.
            Answer(DialogResult.Cancel, form => Assert.IsType<FormCredDefault>(form));
            Assert.Equal(DialogResult.Cancel, Register(stand_in.Url, "TestCancel", true, string.Empty, new CredRecord()));
            Assert.False(Credential.RegistryGet("TestCancel", "1.0", new CredRecord()));
        }

        [Fact]
        public void ValidationIsRefusedAndSkippedWhenNotAsked()
        {
            CredRecord record = new CredRecord();
            record.New();
            Credential.RegistryPut("TestValidate", "1.0", record);
            try
            {
                // The server answers RecordRead with IsDisabled true, which is expected to surface
                // as the Disabled detail in the validation message.
                Exception e = Assert.Throws<Exception>(() => Register(stand_in.Url, "TestValidate", true, string.Empty, new CredRecord()));
                Assert.Equal("The software could not be validated {Credential \"" + record.guid + "\" not active {Disabled}}", e.Message);
                // no url: a call of the service would throw
                Assert.Equal(DialogResult.OK, Register(string.Empty, "TestValidate", false, string.Empty, new CredRecord()));
            }
            finally
            {
                Credential.Unregister("TestValidate", "1.0");
            }
        }
    }
}
