namespace PGDRIVER2DLL
{
    /// <summary>
    /// The driver that StartAutoUpdateThread runs its worker on; callers override
    /// ProcessAutoUpdateData to take the pushed registers.
    /// </summary>
    public class PGDriver : CTCPInterface
    {
    }
}
