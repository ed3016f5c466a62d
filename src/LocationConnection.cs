/// <summary>
/// Links a start and end map coordinate with the UIDrawLine that draws them; the default
/// constructor leaves that line null.
/// </summary>
public class LocationConnection
{
	public MapCoordinate start;

	public MapCoordinate end;

	public UIDrawLine lineInfo;

	public LocationConnection()
	{
		start = new MapCoordinate();
		end = new MapCoordinate();
		lineInfo = null;
	}

	public LocationConnection(MapCoordinate _start, MapCoordinate _end, UIDrawLine _lineInfo)
	{
		start = _start;
		end = _end;
		lineInfo = _lineInfo;
	}
}
