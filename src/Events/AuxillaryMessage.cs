/*
 * Message pairing an integer command with its string data.
 */
namespace brataVia.Events
{
	public class AuxillaryMessage
	{
		public virtual int Command { get; set; }
		public virtual string Data { get; set; }
	}
}
