/// <summary>
/// Touch phases, declared in the order Moved 0, Ended 1, Began 2.
/// </summary>
public enum iPhoneTouchPhase
{
    Moved,
    Ended,
    Began
}
