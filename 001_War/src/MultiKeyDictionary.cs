/*
 * Two-level dictionary whose indexer creates an empty inner dictionary for any unknown outer key,
 * so reading never throws but does add entries; ContainsKey(key1, key2) checks both levels without
 * adding anything.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!ContainsKey(key))
            {
                Add(key, new Dictionary<T2, T3>());
            }
            Dictionary<T2, T3> ret;
            TryGetValue(key, out ret);
            return ret;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> sub;
        TryGetValue(key1, out sub);
        if (sub == null)
        {
            return false;
        }
        else
        {
            return sub.ContainsKey(key2);
        }
    }
}
