/*
 * Registry value helpers that work one level deep. ValueClear deletes every value of a key but
 * leaves its sub keys. ValueCopy copies each value with its kind and leaves environment names
 * unexpanded; with overwrite false, a value the target already has is kept.
 */
using Microsoft.Win32;

namespace Library
{
    public class RegKeyUtil
    {
        public static void ValueClear(RegistryKey key)
        {
            foreach (string name in key.GetValueNames())
                key.DeleteValue(name);
        }

        public static void ValueCopy(RegistryKey source, RegistryKey target, bool overwrite)
        {
            foreach (string name in source.GetValueNames())
            {
                if (overwrite || target.GetValue(name) == null)
                    target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name));
            }
        }
    }
}
