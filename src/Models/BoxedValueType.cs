namespace Brirelor.Models
{
    /// <summary>
    /// Base of the hub messages and commands that carry a single value, fixed at construction.
    /// </summary>
    public class BoxedValueType<T>
    {
        public BoxedValueType(T val)
        {
            Value = val;
        }

        public T Value { get; }
    }
}
