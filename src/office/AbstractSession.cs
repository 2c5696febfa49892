using System.Collections.Concurrent;

namespace com.brivilor.office
{
    /// <summary>
    /// Named values shared by the ribbon and the parts server.
    /// </summary>
    public abstract class AbstractSession
    {
        private ConcurrentDictionary<string, object> attributes = new ConcurrentDictionary<string, object>();

        public void setAttribute(string name, object value)
        {
            attributes[name] = value;
        }

        public object getAttribute(string name)
        {
            object value;
            attributes.TryGetValue(name, out value);
            return value;
        }
    }
}
