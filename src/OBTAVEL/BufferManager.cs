/*
 * Keeps a process-wide table of values keyed by any object. GetVar returns the stored value only
 * when it is non-null and of the requested type, and otherwise returns the given default. Removing
 * the last entry drops the table, and SetVar creates it again.
 */
using System.Collections;

namespace OBTAVEL
{
    public static class  BufferManager 
    {
        static Hashtable buffer = new Hashtable();
        public static T GetVar<T>(object key)
        {
            return GetVar<T>(key, default(T));
        }
        public static T GetVar<T>(object key, T defVar)
        {
            if (buffer != null)
            {
                object obj = buffer[key];
                // A stored value of a different type gives the default instead of throwing.
                if (obj != null && obj is T)
                {
                    return (T)obj;
                }
            }
            return defVar;
        }
        public static void SetVar(object key, object value)
        {
            if (buffer == null) buffer = new Hashtable();
            buffer[key] = value;
        }
        public static void RemoveVar(object key)
        {
            if (buffer != null)
            {
                buffer.Remove(key);
                if (buffer.Count == 0)
                    buffer = null;
            }
        }

    }
}
