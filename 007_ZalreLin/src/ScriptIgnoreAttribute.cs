using System;

namespace ZalreLin
{
    /// <summary>
    /// Marks a member that script serializers and callers leave out.
    /// </summary>
    public class ScriptIgnoreAttribute : Attribute
    {
    }
}
