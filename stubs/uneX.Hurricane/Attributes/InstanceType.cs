// Stand-in for the uneX.Hurricane framework, which no package registry serves: only the members
// this library calls.
namespace uneX.Hurricane.Attributes
{
    public enum InstanceType
    {
        Transient,
        LifeTimeScope,
        Unity
    }
}
