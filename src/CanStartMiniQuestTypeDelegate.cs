/// <summary>
/// Parameterless delegate type that returns a bool, for a yes-or-no check supplied by the caller.
/// </summary>
public delegate bool CanStartMiniQuestTypeDelegate();
