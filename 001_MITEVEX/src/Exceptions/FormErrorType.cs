/*
 * Form field check outcomes: empty, invalid date, invalid email, already used, or OK.
 */
namespace MITEVEX.Exceptions
{
	public enum FormErrorType
	{
			Empty,
			InvalidDate,
			InvalidEmail,
			AlreadyUsed,
			OK
	}

}
