namespace G
{
	/// <summary>
	/// What a poll hands to the waits it evaluates.
	/// </summary>
	public class PollContext
	{
	}
}
