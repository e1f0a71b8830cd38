// Stand-in for the uneX.Hurricane framework, which no package registry serves: only the members
// this library calls.
namespace uneX.Hurricane.InterOp.Marshalling
{
    public enum MarshallingOperation
    {
        /// <summary>
        /// Bytes are read into the instance.
        /// </summary>
        UnMap
    }
}
