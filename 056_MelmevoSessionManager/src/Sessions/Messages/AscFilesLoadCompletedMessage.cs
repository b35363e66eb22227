/*
 * Carries the ASC file mapping whose file loading has completed.
 */
namespace Melmevo.SessionManager.Sessions.Messages
{
	public class AscFilesLoadCompletedMessage
	{
		public AscFileMapping Sender { get; set; }
	}
}
