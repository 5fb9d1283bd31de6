/*
 * Tracks an export job as not run, running, finished or failed.
 */
namespace BrariTia.ClientEnum
{
    public enum ExportStatus
    {
        NoExec = 0,
        Runing = 1,
        Finish = 2,
        Fail = 3
    }
}
