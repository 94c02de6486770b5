/// <summary>
/// Told when any of a world object's values changes.
/// </summary>
public interface WorldObjectListener
{
    void OnWorldObjectChanged(WorldObject worldObject);
}
