/*
 * Registers a software installation against a remote "Database" service and keeps the resulting
 * activation record in the registry under HKEY_LOCAL_MACHINE. When a local record already exists,
 * it can be re-read from the service and checked for being disabled. When no record exists, a
 * credential form is shown and, after OK, a new record is inserted remotely and then saved
 * locally. Each request is a compact XML string signed with a Base64 MD5 hash of the text plus a
 * key, and sent through a manager taken from the proxy setup. The registry helpers all work on the
 * "Activate" subkey beneath the key that WorkReg.KeyBuild builds from gate and build.
 */
using System;
using System.Windows.Forms;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Library
{
    /// <summary>
    /// Holds no state of its own, so each call opens its own registry keys and creates its own
    /// manager.
    /// </summary>
    public class Credential
    {
        /// <summary>
        /// Same as the full overload, but passes null for the form action callback.
        /// </summary>
        public static DialogResult Register(string the_url, int the_timeout, string the_gate, string the_key, string the_build, string my_database, string my_table, bool validate, string a_dir, string a_name, Form the_parent, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states)
        {
            return Register(the_url, the_timeout, the_gate, the_key, the_build, my_database, my_table, validate, a_dir, a_name, the_parent, record, trial, init_parent, proxy_setup, the_states, null);
        }

        /// <summary>
        /// Returns OK whenever a stored record is found, whether or not an online check runs.
        /// Otherwise it returns the form's result, and only after OK does it create and store a new
        /// record. Every failure while loading, calling the service or storing is thrown rather
        /// than returned.
        /// </summary>
        public static DialogResult Register(string the_url, int the_timeout, string the_gate, string the_key, string the_build, string my_database, string my_table, bool validate, string a_dir, string a_name, Form the_parent, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states, CallbackCredFormAction f_action)
        {
            DialogResult result = DialogResult.OK;

            // see if we have a software registration record on this computer
            bool found = false;
            try
            {
                // Fills record from the registry as a side effect and returns true only when the
                // "Activate" subkey could be entered.
                found = Credential.RegistryGet(the_gate, the_build, record);
            }
            catch (Exception e)
            {
                throw new Exception("The credential record could not be loaded {" + e.Message + "}");
            }

            if (found)
            {
                // With validate false, the stored record is accepted as it is and no network call
                // is made.
                if (validate)
                {
                    // create manager
                    ManagerObj manager = proxy_setup.GetManager();
                    manager.Parent = the_parent;
                    manager.Url = the_url;
                    manager.Timeout = the_timeout;

                    // create 'Database' service
                    XmlDocument doc = new XmlDocument();
                    string service = "Database";
                    string command = "RecordRead";
                    // Only the record's guid is sent here. The reply's Data/Record/Table element
                    // is what gets read below.
                    string document = "<Data>\r\n"
                    + "\t<Gate Data=\"" + SecurityElement.Escape(the_gate) + "\" />\r\n"
                    + "\t<Service Data=\"" + service + "\" />\r\n"
                    + "\t<Command Data=\"" + command + "\" />\r\n"
                    + "\t<Parameter>\r\n"
                    + "\t\t<Database Name=\"" + SecurityElement.Escape(my_database) + "\" />\r\n"
                    + "\t\t<Record>\r\n"
                    + "\t\t\t<Table Name=\"" + SecurityElement.Escape(my_table) + "\">\r\n"
                    + "\t\t\t\t<MyGuid Data=\"" + SecurityElement.Escape(record.guid) + "\" />\r\n"
                    + "\t\t\t</Table>\r\n"
                    + "\t\t</Record>\r\n"
                    + "\t</Parameter>\r\n"
                    + "</Data>\r\n";
                    // Line breaks and tabs are removed before hashing, so the hash covers exactly
                    // the compact text that is sent; the layout above only aids reading.
                    document = document.Replace("\r\n", string.Empty);
                    document = document.Replace("\t", string.Empty);
                    // The signature is Base64 of MD5 over the UTF-8 bytes of the document with
                    // the_key appended. The key itself is never part of the sent document.
                    string hash = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(document + the_key)));

                    // call web service
                    try
                    {
                        doc.LoadXml(manager.Service(document, hash));

                        // Errors are reported in two places: a top-level Error element carrying
                        // its message in a Data attribute, or a record-level Error whose message
                        // sits in its Text child.
                        if (doc["Data"]["Error"] != null)
                            throw new Exception(doc["Data"]["Error"].GetAttribute("Data"));
                        if (doc["Data"]["Record"]["Error"] != null)
                            throw new Exception(doc["Data"]["Record"]["Error"]["Text"].GetAttribute("Data"));

                        // get 'IsDisabled' result
                        try
                        {
                            // IsDisabled, when present, decides on its own and DateDisabled is
                            // then ignored. An IsDisabled element without a Data attribute counts
                            // as active. Without IsDisabled, a DateDisabled earlier than now
                            // throws; for example, yesterday's date gives "Disabled". If neither
                            // element is present, the credential is rejected.
                            XmlElement element = doc["Data"]["Record"]["Table"]["IsDisabled"];
                            if (element != null)
                            {
                                if (element.HasAttribute("Data"))
                                {
                                    if (MyConvert.ToBoolean(element.GetAttribute("Data")))
                                        throw new Exception("Disabled");
                                }
                            }
                            else
                            {
                                element = doc["Data"]["Record"]["Table"]["DateDisabled"];
                                if (element != null)
                                {
                                    if (element.HasAttribute("Data"))
                                    {
                                        if (MyConvert.ToDateTime(element.GetAttribute("Data")) < DateTime.Now)
                                            throw new Exception("Disabled");
                                    }
                                }
                                else
                                    throw new Exception("No indicator found");
                            }
                        }
                        catch (Exception e)
                        {
                            // This catch sits inside the outer one, so messages nest, e.g. The
                            // software could not be validated {Credential "g" not active
                            // {Disabled}}.
                            throw new Exception("Credential \"" + record.guid + "\" not active {" + e.Message + "}");
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception("The software could not be validated {" + e.Message + "}");
                    }

                    bool bret = false;
                    try
                    {
                        // Merges the returned Table markup into record. The registry is rewritten
                        // only when MarkupIn returns true.
                        bret = record.MarkupIn(doc["Data"]["Record"]["Table"].OuterXml);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("The credential record could not be updated {" + e.Message + "}");
                    }
                    if (bret)
                        Credential.RegistryPut(the_gate, the_build, record);
                }
            }
            else
            {
                // show the credential form
                if (a_name.Length > 0)
                    result = CredFormLoad.Invoke(a_dir, a_name, the_parent, CredFormMode.CredentialAdd, record, trial, init_parent, proxy_setup, the_states, f_action);
                else
                {
                    FormCredDefault dlg = new FormCredDefault(proxy_setup);
                    result = dlg.ShowDialog(the_parent);
                }
                if (result == DialogResult.OK)
                {
                    // generate unique tokens
                    record.New();

                    // create manager
                    ManagerObj manager = proxy_setup.GetManager();
                    manager.Parent = the_parent;
                    manager.Url = the_url;
                    manager.Timeout = the_timeout;

                    // create 'Database' service
                    XmlDocument doc = new XmlDocument();
                    string service = "Database";
                    string command = "RecordInsert";
                    string record_token = record.MarkupOut();
                    // A positive trial adds a DateDisabled that many days after today; for
                    // example, trial 30 yields today plus 30 days, which the validate path later
                    // compares with DateTime.Now. Zero or a negative value adds no expiry.
                    if (trial > 0)
                        record_token += "<DateDisabled Data=\"" + MyConvert.ToString(DateTime.Today.AddDays(trial)) + "\" />\r\n";
                    // Unlike the read request, the insert carries a Log block with security level,
                    // signature and reason.
                    string document = "<Data>\r\n"
                    + "\t<Gate Data=\"" + SecurityElement.Escape(the_gate) + "\" />\r\n"
                    + "\t<Service Data=\"" + service + "\" />\r\n"
                    + "\t<Command Data=\"" + command + "\" />\r\n"
                    + "\t<Parameter>\r\n"
                    + "\t\t<Database Name=\"" + SecurityElement.Escape(my_database) + "\" />\r\n"
                    + "\t\t<Log>\r\n"
                    + "\t\t\t<Security Data=\"0\" />\r\n"
                    + "\t\t\t<Signature Data=\"Credential.Register\" />\r\n"
                    + "\t\t\t<Reason Data=\"Software Activation\" />\r\n"
                    + "\t\t</Log>\r\n"
                    + "\t\t<Record>\r\n"
                    + "\t\t\t<Table Name=\"" + SecurityElement.Escape(my_table) + "\">\r\n"
                    + record_token
                    + "\t\t\t</Table>\r\n"
                    + "\t\t</Record>\r\n"
                    + "\t</Parameter>\r\n"
                    + "</Data>\r\n";
                    document = document.Replace("\r\n", string.Empty);
                    document = document.Replace("\t", string.Empty);
                    string hash = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(document + the_key)));

                    // call web service
                    try
                    {
                        doc.LoadXml(manager.Service(document, hash));

                        if (doc["Data"]["Error"] != null)
                            throw new Exception(doc["Data"]["Error"].GetAttribute("Data"));
                        if (doc["Data"]["Record"]["Error"] != null)
                            throw new Exception(doc["Data"]["Record"]["Error"]["Text"].GetAttribute("Data"));
                    }
                    catch (Exception e)
                    {
                        throw new Exception("The software could not be activated {" + e.Message + "}");
                    }

                    try
                    {
                        // Here the return value of MarkupIn is ignored, because the record is
                        // always written to the registry below.
                        record.MarkupIn(doc["Data"]["Record"]["Table"].OuterXml);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("The credential record could not be updated {" + e.Message + "}");
                    }

                    // By this point the remote insert has already succeeded. The local save opens
                    // with KEY_READ_WRITE and throws when the build key or "Activate" cannot be
                    // reached, instead of returning false as RegistryPut does.
                    bool bret = false;
                    // save the record to the registry
                    WorkRegKey build = new WorkRegKey(WorkRegType.HKEY_LOCAL_MACHINE, WorkRegMode.KEY_READ_WRITE);
                    if (WorkReg.KeyBuild(build, the_gate, the_build))
                    {
                        if (build.StepIn("Activate"))
                        {
                            record.RegistryPut(build.Key);
                            bret = true;
                        }
                        build.Close();
                    }

                    if (!bret)
                        throw new Exception("The credential record could not be created");
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the stored activation values under "Activate", if that subkey can be entered, and
        /// then closes the build key with Close(true).
        /// </summary>
        public static void Unregister(string the_gate, string the_build)
        {
            WorkRegKey build = new WorkRegKey(WorkRegType.HKEY_LOCAL_MACHINE, WorkRegMode.KEY_WRITE);
            if (WorkReg.KeyBuild(build, the_gate, the_build))
            {
                // delete the previous activation
                if (build.StepIn("Activate"))
                    RegKeyUtil.ValueClear(build.Key);
                build.Close(true);
            }
        }

        /// <summary>
        /// Returns false, leaving record untouched, when either the build key or its "Activate"
        /// subkey cannot be reached. Otherwise it loads record from that subkey and returns true.
        /// </summary>
        public static bool RegistryGet(string the_gate, string the_build, CredRecord record)
        {
            bool bret = false;
            WorkRegKey build = new WorkRegKey(WorkRegType.HKEY_LOCAL_MACHINE, WorkRegMode.KEY_READ);
            if (WorkReg.KeyBuild(build, the_gate, the_build))
            {
                if (build.StepIn("Activate"))
                {
                    record.RegistryGet(build.Key);
                    bret = true;
                }
                build.Close();
            }
            return bret;
        }

        /// <summary>
        /// Uses the same lookup as RegistryGet but opens for writing. A false result means nothing
        /// was written.
        /// </summary>
        public static bool RegistryPut(string the_gate, string the_build, CredRecord record)
        {
            bool bret = false;
            WorkRegKey build = new WorkRegKey(WorkRegType.HKEY_LOCAL_MACHINE, WorkRegMode.KEY_WRITE);
            if (WorkReg.KeyBuild(build, the_gate, the_build))
            {
                if (build.StepIn("Activate"))
                {
                    record.RegistryPut(build.Key);
                    bret = true;
                }
                build.Close();
            }
            return bret;
        }

        /// <summary>
        /// Copies the values from the_path in the given hive into "Activate" under gate and build.
        /// The source values are cleared whenever the source path opens, whether or not the copy
        /// ran.
        /// </summary>
        public static void MoveRecord(WorkRegType the_type, string the_path, string the_gate, string the_build)
        {
            WorkRegKey source = new WorkRegKey(the_type, WorkRegMode.KEY_WRITE);
            if (WorkReg.KeyPath(source, the_path))
            {
                WorkRegKey target = new WorkRegKey(WorkRegType.HKEY_LOCAL_MACHINE, WorkRegMode.KEY_READ_WRITE);
                if (WorkReg.KeyBuild(target, the_gate, the_build))
                {
                    if (target.StepIn("Activate"))
                    {
                        RegKeyUtil.ValueCopy(source.Key, target.Key, false);
                        target.Close();
                    }
                }
                RegKeyUtil.ValueClear(source.Key);
                source.Close(true);
            }
        }
    }
}
