namespace MITEVEX.Models.InterventionRequest
{
	/// <summary>
	/// Where the intervention takes place (id, name), e.g. "Sur site".
	/// </summary>
	public class ServiceLocation : CommonModel
	{
	}
}
