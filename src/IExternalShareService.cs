using System.Threading.Tasks;

namespace Rentatia
{
	/// <summary>
	/// Platform-specific way to open the share sheet for a file.
	/// </summary>
	public interface IExternalShareService
	{
		Task Show (string path);
	}
}
