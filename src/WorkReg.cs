/*
 * Steps a WorkRegKey down a backslash path one sub key at a time, skipping empty parts; KeyBuild
 * walks SOFTWARE, then the gate, then the build. On the first failed step it returns false and
 * leaves the key at the last level reached, which Close still unwinds.
 */
using System;

namespace Library
{
    public class WorkReg
    {
        public static bool KeyBuild(WorkRegKey key, string the_gate, string the_build)
        {
            return KeyPath(key, "SOFTWARE\\" + the_gate + "\\" + the_build);
        }

        public static bool KeyPath(WorkRegKey key, string the_path)
        {
            foreach (string name in the_path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!key.StepIn(name))
                    return false;
            }
            return true;
        }
    }
}
