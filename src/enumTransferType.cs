namespace PGDRIVER2DLL
{
    /// <summary>
    /// Values 0 to 5 pair UDP, TCP and COM with sync or async; 0x10 marks EX variants, 0x20 onward
    /// OLDM.
    /// </summary>
    public enum enumTransferType { TYPE_UDP = 0, TYPE_UDP_ASYN, TYPE_TCP_SYN = 0x2, TYPE_TCP_ASYN, TYPE_COM_SYN = 0x4, TYPE_COM_ASYN, TYPE_UDP_EX = 0x10, TYPE_UDP_ASYN_EX, TYPE_TCP_SYN_EX = 0x12, TYPE_TCP_ASYN_EX, TYPE_COM_SYN_EX = 0x14, TYPE_COM_ASYN_EX, TYPE_UDP_OLDM = 0x20, TYPE_COM_OLDM = 0x21, TYPE_UDP_OLDMEX = 0x22, TYPE_COM_OLDMEX = 0x23 };
}
