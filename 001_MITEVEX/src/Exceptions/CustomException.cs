/*
 * Exception that carries a technical message and an optional FormattedMessage for display, which
 * stays null with the single-argument constructor.
 */
using System;
 namespace MITEVEX.Exceptions { public class CustomException : Exception { public readonly string FormattedMessage; public const string UserMessageKey = "UserMessage";
 public CustomException (string message, string formattedMessage) : base (message) { FormattedMessage = formattedMessage; }
 public CustomException (string message) : base (message) { }
 } }
