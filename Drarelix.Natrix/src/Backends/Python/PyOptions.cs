/*
 * Mutable Python-output settings: InternalPrefix starts as an underscore, and two public fields
 * hold the status strings for success and no-data.
 */
namespace Drarelix.Natrix.Backends.Python;

public class PyOptions
{
	public string InternalPrefix { get; set; }

	public string SuccessReturnValue = "ReturnStatus.RET_SUCCESS";
	public string NoDataReturnValue = "ReturnStatus.RET_NODATA";

	public PyOptions()
	{
		InternalPrefix = "_";
	}
}
