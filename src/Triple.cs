/*
 * Stores one state in a private enum. A default struct holds Unsure, the enum's first value.
 */
using System;

/// <summary>
/// A three-way answer: yes, no or unsure. Setting one of the flags makes it the answer.
/// </summary>
[Serializable]
public struct Triple : IEquatable<Triple>
{
    enum Value { Unsure, Yes, No }

    private Value _value;

    public static Triple Yes { get { return new Triple { _value = Value.Yes }; } }
    public static Triple No { get { return new Triple { _value = Value.No }; } }
    public static Triple Unsure { get { return new Triple { _value = Value.Unsure }; } }

    public bool yes
    {
        get { return _value == Value.Yes; }
        // Clearing yes resets the value to Unsure whatever it was, so a No becomes Unsure too.
        set { _value = value ? Value.Yes : Value.Unsure; }
    }

    public bool no
    {
        get { return _value == Value.No; }
        // Clearing no likewise turns a Yes into Unsure.
        set { _value = value ? Value.No : Value.Unsure; }
    }

    public bool unsure
    {
        get { return _value == Value.Unsure; }
        // Setting unsure to false changes nothing.
        set { if (value) _value = Value.Unsure; }
    }

    public bool Equals(Triple other)
    {
        return _value == other._value;
    }

    public override bool Equals(object obj)
    {
        return obj is Triple other && Equals(other);
    }

    public override int GetHashCode()
    {
        // The hash is 0, 1 or 2, following the enum's order.
        return (int)_value;
    }

    public static bool operator ==(Triple a, Triple b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(Triple a, Triple b)
    {
        return !a.Equals(b);
    }

    public override string ToString()
    {
        return _value.ToString();
    }
}
