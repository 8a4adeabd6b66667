/*
 * Wraps a value so that every assignment through Value, even of an unchanged value, calls the
 * given callback; the constructors set the value without calling it.
 */
using System;

public class DebugUIProperty<T>
{
    private T _value;

    public T Value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = value;
            _onChange.Invoke(value);
        }
    }

    private Action<T> _onChange;

    public DebugUIProperty(Action<T> onChange)
    {
        this._value = default(T);
        this._onChange = onChange;
    }

    public DebugUIProperty(T initialValue, Action<T> onChange)
    {
        this._value = initialValue;
        this._onChange = onChange;
    }
}
