/*
 * Kind of storage location: drive, SMB or HTTP; Unknown is zero.
 */
namespace EltaTo.Storage
{
    public enum LocationKind
    {
        Unknown = 0,

        Drive = 1,
        SMB = 2,
        HTTP = 3
    }
}
