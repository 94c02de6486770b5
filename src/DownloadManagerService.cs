/*
 * Exposes CURLDownloadManager as a service component with no added behavior.
 */
using com.jalbero.jm.unity.net.curl;

public class DownloadManagerService : CURLDownloadManager {
}
