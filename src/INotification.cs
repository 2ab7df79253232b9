/*
 * Declares a contract for showing a notification with a title and message.
 */
namespace Rentatia
{
	public interface INotification
	{
		void Show (string title, string message);
	}
}
