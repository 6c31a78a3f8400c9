/// <summary>
/// One entry of a crew log, as CrewLog.LoadLogEvent adds it: the log it was written to and the
/// entry's key in that log.
/// </summary>
public class SituationLog
{
	private readonly CrewLog log;
	private readonly int entry;

	public SituationLog(CrewLog log, int entry)
	{
		this.log = log;
		this.entry = entry;
	}
}
