// Stand-in for the maker's shared library: the shared "empty" instances.
using System;
using System.Collections.Concurrent;

/// <summary>
/// Base of types that have one shared empty instance (Empty&lt;T&gt;.Instance).
/// </summary>
public class Empty
{
    internal static ConcurrentDictionary<Type, object> Instances { get; } = new ConcurrentDictionary<Type, object>();

    /// <summary>
    /// True only for the instance that Empty&lt;T&gt;.Instance hands out for this exact type.
    /// </summary>
    public bool IsEmpty => IsEmptyInstance(this);

    public static bool IsEmptyInstance(object item)
        => item != null && Instances.TryGetValue(item.GetType(), out var instance) && ReferenceEquals(instance, item);
}

public static class Empty<T> where T : new()
{
    public static T Instance { get; } = (T)Empty.Instances.GetOrAdd(typeof(T), _ => new T());
}
