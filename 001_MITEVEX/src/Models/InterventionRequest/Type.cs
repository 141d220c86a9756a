namespace MITEVEX.Models.InterventionRequest
{
	/// <summary>
	/// An intervention type (id, name), e.g. "Vérification".
	/// </summary>
	public class Type : CommonModel
	{
	}
}
