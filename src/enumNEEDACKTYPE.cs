namespace PGDRIVER2DLL
{
    /// <summary>
    /// Acknowledgement options; OPT_BROAD is 4, the others 0, 1, 2.
    /// </summary>
    internal enum enumNEEDACKTYPE { OPT_NEEDACK = 0, OPT_NOACK, OPT_NOADDRINR, OPT_BROAD = 0x4 };
}
