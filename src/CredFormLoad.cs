/*
 * Loads the assembly a_name from a_dir and searches its public types for the first Form subclass
 * with a public constructor taking exactly the seven credential arguments. That form is created,
 * shown modally over the_parent, and disposed once it closes; its dialog result is returned. When
 * no type matches, an exception naming the file is thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Loads the caller's credential form from its assembly and shows it.
    /// </summary>
    public class CredFormLoad
    {
        public static DialogResult Invoke(string a_dir, string a_name, Form the_parent, CredFormMode mode, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states, CallbackCredFormAction f_action)
        {
            // GetConstructor matches these types in this order, so they must line up with the
            // argument array passed to Invoke below.
            Type[] types = { typeof(CredFormMode), typeof(CredRecord), typeof(int), typeof(InitFile), typeof(ProxySetup), typeof(StateList), typeof(CallbackCredFormAction) };
            foreach (Type type in Assembly.LoadFrom(Path.Combine(a_dir, a_name)).GetExportedTypes())
            {
                ConstructorInfo constructor = type.GetConstructor(types);
                if (type.IsSubclassOf(typeof(Form)) && constructor != null)
                {
                    using (Form form = (Form)constructor.Invoke(new object[] { mode, record, trial, init_parent, proxy_setup, the_states, f_action }))
                        return form.ShowDialog(the_parent);
                }
            }
            throw new Exception("No credential form found in \"" + a_name + "\"");
        }
    }
}
