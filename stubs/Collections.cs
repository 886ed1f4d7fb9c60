// Stand-in for the Godot engine: Godot.Collections, on the .NET collections.
using System.Collections.Generic;

namespace Godot.Collections;

public class Array : List<Variant>
{
    public Array() { }

    public Array(IEnumerable<Variant> items) : base(items) { }
}

public class Array<T> : List<T>
{
    public Array() { }

    public Array(IEnumerable<T> items) : base(items) { }
}

/// <summary>
/// Unlike Godot's Dictionary, insertion order isn't guaranteed here.
/// </summary>
public class Dictionary : System.Collections.Generic.Dictionary<Variant, Variant>
{
}

public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
{
}
