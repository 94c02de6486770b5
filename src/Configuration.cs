/// <summary>
/// Configuration values looked up by section and key; Refresh reloads them from their source.
/// </summary>
public interface Configuration
{
    T Get<T>(string section, string key);
    void Refresh();
}
