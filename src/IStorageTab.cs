/// <summary>
/// Storage window tab that can be activated, deactivated, and asked to show an item by name.
/// </summary>
public interface IStorageTab
{
    void ActivateTab();
    void DeactivateTab();
    void ShowItem( string itemName );
}
