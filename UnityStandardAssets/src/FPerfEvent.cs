/*
 * Records a named start timestamp at construction and measures elapsed time from it.
 */
using System.Diagnostics;

public class FPerfEvent
{
	public string Name { get; set; }
	protected long StartTimestamp;
	public FPerfEvent(string name)
	{
		this.Name = name;
		this.StartTimestamp = Stopwatch.GetTimestamp();
	}
	public long Stop()
	{
		// Returns raw Stopwatch ticks, not milliseconds; the start is never reset, so repeated
		// calls keep growing.
		return Stopwatch.GetTimestamp() - this.StartTimestamp;
	}
}
