using System;

namespace ZalreLin
{
    /// <summary>
    /// Marks a member that script serializers leave out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ScriptIgnoreAttribute : Attribute
    {
    }
}
