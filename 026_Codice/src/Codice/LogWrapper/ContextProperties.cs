/*
 * Copies the log4net thread context properties of the current thread into name and value pairs so
 * that another thread can reinstall them. Get returns null when log4net reports no keys for the
 * thread. Set clears the current thread's properties first, so a null snapshot leaves that thread
 * with none.
 */
using log4net;

namespace Codice.LogWrapper
{
    public static class ContextProperties
    {
        public static ContextPropertyInfo[] Get()
        {
            string[] keys = ThreadContext.Properties.GetKeys();

            if (keys == null)
                return null;

            ContextPropertyInfo[] properties = new ContextPropertyInfo[keys.Length];

            for (int i = 0; i < keys.Length; i++)
            {
                string key = keys[i];
                properties[i] = new ContextPropertyInfo(key, ThreadContext.Properties[key]);
            }

            return properties;
        }

        public static void Set(ContextPropertyInfo[] properties)
        {
            ThreadContext.Properties.Clear();

            if (properties == null)
                return;

            foreach (ContextPropertyInfo property in properties)
                ThreadContext.Properties[property.Name] = property.Value;
        }
    }

    public class ContextPropertyInfo
    {
        public readonly string Name;
        public readonly object Value;

        public ContextPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
