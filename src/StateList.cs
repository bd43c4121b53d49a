using System.Collections.Generic;

namespace Library
{
    /// <summary>
    /// State names, handed on to the caller's credential form.
    /// </summary>
    public class StateList : List<string>
    {
    }
}
