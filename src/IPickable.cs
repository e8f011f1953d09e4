/// <summary>
/// Contract for objects that can be picked up, told whether the player did it.
/// </summary>
public interface IPickable
{
    void PickUp(bool pickedByPlayer);
}
