using System;
 namespace MITEVEX.Exceptions { public class MalformedJsonException : Exception { public MalformedJsonException (string message) : base (message) { } } }
