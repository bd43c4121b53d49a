using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Library
{
    public enum WorkRegType
    {
        HKEY_CURRENT_USER,
        HKEY_LOCAL_MACHINE
    }

    public enum WorkRegMode
    {
        KEY_READ,
        KEY_WRITE,
        KEY_READ_WRITE
    }

    /// <summary>
    /// A registry hive and the chain of sub keys stepped into below it; Key is the innermost.
    /// </summary>
    public class WorkRegKey
    {
        private WorkRegMode mode;
        private List<RegistryKey> keys = new List<RegistryKey>();
        private List<string> names = new List<string>();

        public WorkRegKey(WorkRegType the_type, WorkRegMode the_mode)
        {
            mode = the_mode;
            keys.Add(the_type == WorkRegType.HKEY_CURRENT_USER ? Registry.CurrentUser : Registry.LocalMachine);
        }

        public RegistryKey Key
        {
            get { return keys[keys.Count - 1]; }
        }

        // in KEY_READ the sub key must exist; the write modes create it
        public bool StepIn(string name)
        {
            RegistryKey key = null;
            try
            {
                key = (mode == WorkRegMode.KEY_READ) ? Key.OpenSubKey(name, false) : Key.CreateSubKey(name);
            }
            catch (Exception)
            {
            }
            if (key == null)
                return false;
            keys.Add(key);
            names.Add(name);
            return true;
        }

        public void Close()
        {
            Close(false);
        }

        // remove: also delete, innermost first, each key stepped into that is left empty
        public void Close(bool remove)
        {
            for (int i = keys.Count - 1; i > 0; i--)
            {
                bool empty = remove && keys[i].ValueCount == 0 && keys[i].SubKeyCount == 0;
                keys[i].Close();
                if (empty)
                    keys[i - 1].DeleteSubKey(names[i - 1], false);
                keys.RemoveAt(i);
                names.RemoveAt(i - 1);
            }
        }
    }
}
