/*
 * Exception for messages raised by native code, carrying a separate stack trace string. Every
 * constructor chains to the three-argument one, filling omitted parts with an empty string or a
 * null inner exception.
 */
using System;

/**
 * Used to pass messages thrown by a native dll.
 */
public class NativeException : Exception
{
    /// <summary>
    /// Read through an Exception reference, StackTrace gives the base property rather than this
    /// field.
    /// </summary>
    public string StackTrace;

    public NativeException() : this(string.Empty) {}

    public NativeException(string message) : this(message, (Exception)null, string.Empty) {}

    public NativeException(string message, Exception inner) : this(message, inner, string.Empty) {}
    
    public NativeException(string message, string stackTrace) : this(message, (Exception)null, stackTrace) {}
    
    public NativeException(string message, Exception inner, string stackTrace) : base(message, inner)
    {
        StackTrace = stackTrace;
    }
}
