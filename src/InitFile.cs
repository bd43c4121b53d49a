namespace Library
{
    /// <summary>
    /// The caller's settings file, handed on to its credential form.
    /// </summary>
    public class InitFile
    {
        public string Path = string.Empty;
    }
}
