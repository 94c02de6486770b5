/// <summary>
/// A world chosen to enter: its id, title and owner.
/// </summary>
public class WorldInfo
{
    private readonly string uuid;
    private readonly string title;
    private readonly string owner;

    public WorldInfo(string uuid, string name, string owner)
    {
        this.uuid = uuid;
        this.title = name;
        this.owner = owner;
    }

    public string GetUUID()
    {
        return uuid;
    }

    public string GetTitle()
    {
        return title;
    }

    public string GetOwner()
    {
        return owner;
    }
}
