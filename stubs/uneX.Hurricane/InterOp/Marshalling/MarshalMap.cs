// Stand-in for the uneX.Hurricane framework, which no package registry serves: only the members
// this library calls.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace uneX.Hurricane.InterOp.Marshalling
{
    /// <summary>
    /// Describes where each property of T lies in a byte array; Configure maps them one by one.
    /// </summary>
    public abstract class MarshalMap<T>
    {
        internal byte[] Data { get; set; }
        internal T Instance { get; set; }

        public abstract long Configure(T instance, int length, long startIndex, MarshallingOperation unMap);

        /// <summary>
        /// Reads the property's little-endian value at index and returns its size in bytes.
        /// </summary>
        protected int Map<TProperty>(Expression<Func<T, TProperty>> property, long index)
        {
            object value;
            int size;
            if (typeof(TProperty) == typeof(int))
            {
                value = BitConverter.ToInt32(Data, (int)index);
                size = 4;
            }
            else if (typeof(TProperty) == typeof(short))
            {
                value = BitConverter.ToInt16(Data, (int)index);
                size = 2;
            }
            else
            {
                throw new NotSupportedException("Cannot map a property of type " + typeof(TProperty).Name);
            }

            SetValue(property, value);
            return size;
        }

        /// <summary>
        /// Copies count bytes at index into a byte[] property and returns count.
        /// </summary>
        protected int Map(Expression<Func<T, byte[]>> property, long index, int count)
        {
            var value = new byte[count];
            Array.Copy(Data, index, value, 0, count);
            SetValue(property, value);
            return count;
        }

        private void SetValue(LambdaExpression property, object value)
        {
            var member = (PropertyInfo)((MemberExpression)property.Body).Member;
            member.SetValue(Instance, value);
        }
    }
}
