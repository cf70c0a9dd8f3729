/// <summary>
/// Game item with a type, count, id, unique id and consumable resource.
/// </summary>
public interface iGameItem {
	eItemType type{get;}
	int count{get;}
	string id{get;}
	string unique_id{get;}
	ConsumableResource resource{get;}
}
