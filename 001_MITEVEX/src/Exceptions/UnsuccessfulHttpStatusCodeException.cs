/*
 * Exception that records an unsuccessful HTTP status code, with a message built from that code and
 * an optional inner exception.
 */
using System;
using System.Net;
 namespace MITEVEX.Exceptions { public class UnsuccessfulHttpStatusCodeException : Exception { public HttpStatusCode HttpStatucCode {
 get;
 private set; }
 /// <summary>
 /// Delegates with a null inner exception.
 /// </summary>
 public UnsuccessfulHttpStatusCodeException (HttpStatusCode httpStatusCode) : this (httpStatusCode, null) {
 }
 /// <summary>
 /// Status 404 gives the message "Unsuccessful HTTP status code : NotFound.".
 /// </summary>
 public UnsuccessfulHttpStatusCodeException (HttpStatusCode httpStatusCode, Exception innerException) : base ("Unsuccessful HTTP status code : " + httpStatusCode + ".", innerException) { HttpStatucCode = httpStatusCode; } } }
