/*
 * A two-level dictionary whose indexer creates an empty inner map for an unseen outer key, so
 * reading adds entries. The two-key ContainsKey checks presence without adding anything.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1,T2,T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public new Dictionary<T2, T3> this[T1 key]{
        get {
            if (!this.ContainsKey(key))
            {
                Add(key, new Dictionary<T2, T3>());
            }
            Dictionary<T2, T3> value;
            this.TryGetValue(key, out value);
            return value;
        }
    }
    public bool ContainsKey(T1 key1, T2 key2){
        Dictionary<T2, T3> dictionary;
        TryGetValue(key1, out dictionary);
        if (dictionary == null)
            return false;

        return dictionary.ContainsKey(key2);
    }
}
