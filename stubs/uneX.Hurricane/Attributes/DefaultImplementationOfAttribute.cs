// Stand-in for the uneX.Hurricane framework, which no package registry serves: only the members
// this library calls.
using System;

namespace uneX.Hurricane.Attributes
{
    /// <summary>
    /// Marks a class as the implementation that IoC hands out for the contract named by Type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultImplementationOfAttribute : Attribute
    {
        public Type Type { get; set; }
        public InstanceType InstanceType { get; set; }
    }
}
