// Stand-in for the uneX.Hurricane framework, which no package registry serves: only the members
// this library calls.
using System;

namespace uneX.Hurricane.Attributes
{
    /// <summary>
    /// Names, on a contract, the class that implements it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class DefaultImplementationIsAttribute : Attribute
    {
        public Type Type { get; set; }
        public InstanceType InstanceType { get; set; }
    }
}
