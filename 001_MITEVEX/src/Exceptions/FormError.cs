/*
 * Turns form validation failures into CustomException objects whose formatted message names the
 * field, and checks the syntax of email addresses.
 */
using System.Text.RegularExpressions;
 namespace MITEVEX.Exceptions { public static class FormError {
 /// <summary>
 /// The resource text is used as a format pattern, so any {0} placeholder in it receives fieldName.
 /// </summary>
 public static CustomException Create (FormErrorType typeError, string fieldName) { string message = string.Format (_getErrorMessage (typeError), fieldName);
 return new CustomException ("form error", message); }
 /// <summary>
 /// Enum values not listed here get the generic error text.
 /// </summary>
 private static string _getErrorMessage (FormErrorType type) { switch (type) { case FormErrorType.Empty: return AppResources.FORM_INPUT_ERROR_EMPTY; case FormErrorType.InvalidDate: return AppResources.FORM_INPUT_ERROR_INVALID_DATE; case FormErrorType.InvalidEmail: return AppResources.FORM_INPUT_ERROR_INVALID_EMAIL; case FormErrorType.AlreadyUsed: return AppResources.FORM_INPUT_ERROR_ALREADY_USED; default: return AppResources.FORM_INPUT_ERROR_GENERIC; } }
 public static bool CheckEmailValid (string email) { return Regex.Match (email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$").Success; } } }
