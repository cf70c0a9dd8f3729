// Whether a broadcast expects someone to be listening (reported in the log when nobody is).
public enum MessengerMode
{
	REQUIRE_LISTENER,
	DONT_REQUIRE_LISTENER,
}
