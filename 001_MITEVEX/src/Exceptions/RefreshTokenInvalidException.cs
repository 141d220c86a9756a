/*
 * Exception for a rejected refresh token; the two constants hold reason strings for a token that
 * has expired or matches no user.
 */
using System;
 namespace MITEVEX.Exceptions { public class RefreshTokenInvalidException : Exception { public const string USER_NOT_FOUND_WITH_REFRESH_TOKEN = "user_not_found_with_given_refresh_token"; public const string REFRESH_TOKEN_EXPIRED = "expired_refresh_token";
 public RefreshTokenInvalidException (string message) : base (message) { } } }
