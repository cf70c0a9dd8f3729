/// <summary>
/// User gender. Unknown shares Undefined's value 0, so a default-initialized value reads as either
/// name.
/// </summary>
public enum UserGender
{
    Undefined,
    Male,
    Female,
    Unknown = Undefined
}
