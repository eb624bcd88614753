/*
 * Server environments, with -1 for unknown and production as zero.
 */
namespace MFGInterop
{
    public enum ServerType
    {
        UnknownServer = -1,
        ProductionServer = 0,
        StagingServer = 1,
        DevelopmentServer = 2
    }
}
