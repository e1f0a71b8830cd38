using System;

namespace Ixsarix.Pegasus.Media.Annotations
{
    /// <summary>
    /// Marks a member that is used without a reference in code, e.g. through data binding.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
