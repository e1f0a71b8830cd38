// Stand-in for the uneX.Hurricane framework, which no package registry serves: only the members
// this library calls.
namespace uneX.Hurricane.InterOp.Marshalling
{
    public static class Marshaller
    {
        /// <summary>
        /// Fills a new T from data, starting at startIndex, as TMap describes it.
        /// </summary>
        public static T GetInstance<TMap, T>(byte[] data, long startIndex) where TMap : MarshalMap<T>, new() where T : new()
        {
            var instance = new T();
            var map = new TMap { Data = data, Instance = instance };
            map.Configure(instance, data.Length, startIndex, MarshallingOperation.UnMap);
            return instance;
        }
    }
}
