/// <summary>
/// Identifies a game object by its type code, class GUID and instance GUID.
/// </summary>
public interface IAqGenericObject
{
	AqGameObjectTypeEnum AqObjectType { get; }
	AqGuid ClassGUID { get; }
	AqGuid InstanceGUID { get; }
}
