namespace L2AutoTrade
{
    /// <summary>
    /// Adapter pattern for Event Args
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EventArgs<T> : System.EventArgs
    {
        /// <summary>
        /// Wraps a single value of any type so it can be passed through EventHandler&lt;T&gt;.
        /// </summary>
        private readonly T _value;

        public EventArgs(T value)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
        }
    }
}
