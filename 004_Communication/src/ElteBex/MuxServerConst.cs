namespace ElteBex
{
    /// <summary>
    /// Values are const, so assemblies that use them need rebuilding after a change.
    /// </summary>
    public class MuxServerConst
    {
        public const int MAX_NR_ADAPTER = 8;
        // Servers use this default value to scan all devices, when a scan is requested
        // from a client application.
        public const int DEFAULT_SCAN_DURATION = 30;

    }
}
