using com.jalbero.jm.unity.resource;

/// <summary>
/// All behaviour comes from the base class.
/// </summary>
public class ResourceLoaderService : ResourceLoader {
}
