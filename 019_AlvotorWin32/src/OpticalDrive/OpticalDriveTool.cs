using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Alvotor.Win32.OpticalDrive
{
    /// <summary>
    /// Static helpers over kernel32 CreateFile, DeviceIoControl, SetFilePointer and ReadFile.
    /// Methods that take a handle check IsOpen first and return false, null or 0 for a null, closed
    /// or invalid handle instead of throwing.
    /// </summary>
    public static class OpticalDriveTool
    {
        /// <summary>
        /// The handles that hold drive locks made by Lock(string), by drive letter.
        /// </summary>
        private static readonly Dictionary<string, SafeOpticalDriveHandle> _lockHandles = new Dictionary<string, SafeOpticalDriveHandle>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Access rights for CreateFile. Only GenericRead is used here; a value of 0 requests
        /// neither read nor write rights.
        /// </summary>
        [Flags]
        public enum EFileAccess : uint
        {
            //
            // AccessMask flag definitions
            //

            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll  = 0x10000000
        }

        /// <summary>
        /// Attribute bits and open flags share one mask because CreateFile takes them in one
        /// argument. Only None is used here.
        /// </summary>
        [Flags]
        public enum EFileAttributes : uint
        {
            None            = 0,    // Normal file
            // File attributes are used in the dwFileAttributes member.Multiple values can be combined using the OR operator.

            Readonly		= 0x00000001,  // Indicates a read-only file.
            Hidden			= 0x00000002,  // Indicates a hidden file.
            System		    = 0x00000004,  // Indicates a system file.
            Directory		= 0x00000010,  // Indicates a directory file.
            Archive		    = 0x00000020,  // Indicates an archive file.
            Device		    = 0x00000040,  // This value is reserved for system use.
            Normal			= 0x00000080,  // Indicates a normal file. This value is valid only if used by itself.
            Temporary		= 0x00000100,  // Indicates a file that is being used for temporary storage.
            SparseFile		= 0x00000200,  // Indicates a sparse file.
            ReparsePoint	= 0x00000400,  // Indicates a file or directory that has an associated reparse point.
            Compressed		= 0x00000800,  // Indicates a file or directory that is compressed. For a file, all of the data in the file is compressed. For a directory, compression is the default for newly created files and subdirectories.
            Offline		    = 0x00001000,  // Indicates a file whose data is available only when it is backed up from offline storage.
            NotContentIndexed = 0x00002000,
            Encrypted		= 0x00004000,  // Indicates a file or directory that is encrypted. For a file, all data streams in the file are encrypted.For a directory, encryption is the default for newly created files and subdirectories.

            // This flag modifies the semantics of the CreateFile function.
            Write_Through	= 0x80000000,  // Instructs the system to write through any intermediate cache and go directly to disk.
            Overlapped      = 0x40000000,  // Instructs the system to initialize the object, so the handle it returns obtains overlapped input/output (I/O). It also instructs the system to execute I/O operations to the device either asynchronously or synchronously.
            NoBuffering     = 0x20000000,  // Instructs the system to open the file with no intermediate buffering or caching.An application must meet certain requirements when working with files opened with FILE_FLAG_NO_BUFFERING.
            RandomAccess    = 0x10000000,  // Indicates that an application is designed for random access caching.
            SequentialScan  = 0x08000000,  // Indicates that an application is designed for sequential access. 
            DeleteOnClose   = 0x04000000,  // Indicates that the system should delete the file immediately after all handles to it have been closed.
            BackupSemantics = 0x02000000,  // Indicates that the file is being opened or created for a backup or restore operation.
            PosixSemantics	= 0x01000000,  // Indicates that the file is to be accessed according to POSIX rules.

            // This flag should be specified only if the reparse point is implemented by a file system filter.
            // If this flag is set, CreateFile succeeds for tagged files even if the filter implementing the reparse point is not loaded.
            OpenReparsePoint = 0x00200000,  // Indicates that reparse point processing should not occur; that is, CreateFile should open the reparse point itself and not the file that is referenced by the reparse point. This flag has no effect on non-NTFS file systems.
            OpenNoRecall    = 0x00100000,   // Indicates that the file data is requested, but it should continue to remain in remote storage. It does not affect the dates shown for the file.
            FirstPipeInstance = 0x00080000  // Indicates that the application can create the first instance of a pipe.
        }

        /// <summary>
        /// Read lets other handles read the device at the same time; None asks for exclusive use.
        /// </summary>
        [Flags]
        public enum EFileShare : uint
        {
            None            = 0x00000000,
            Read            = 0x00000001,
            Write           = 0x00000002,
            Delete          = 0x00000004
        }

        /// <summary>
        /// These are distinct choices, not bits: New | CreateAlways gives 3, which is OpenExisting.
        /// Only OpenExisting is used here, because a device path must already exist.
        /// </summary>
        [Flags]
        public enum ECreationDisposition : uint
        {
            // Creates a new file. If the file exists, the function fails.
            New                = 0x00000001,
            // Creates a new file. If the file exists, the function overwrites the file and clears the existing attributes.
            CreateAlways       = 0x00000002,
            // Opens the file. The function fails if the file does not exist.
            OpenExisting       = 0x00000003,
            // Opens the file, if it exists. If the file does not exist, the function creates the file as if dwCreationDisposition were CREATE_NEW.
            OpenAlways         = 0x00000004,
            // Opens the file and truncates it so that its size is zero bytes. The calling process must open the file with at least GENERIC_WRITE access to the file. The function fails if the file does not exist.
            TruncateExisting   = 0x00000005
        }

        /// <summary>
        /// Device type numbers placed in the top half of a control code by a 16-bit shift. They are
        /// numbers, not bits: CDRom | Disk gives 7, which is Disk.
        /// </summary>
        [Flags]
        public enum EFileDevice : uint
        {
            Beep            = 0x00000001,
            CDRom           = 0x00000002,
            CDRomFileSytem  = 0x00000003,
            Controller      = 0x00000004,
            Datalink        = 0x00000005,
            Dfs             = 0x00000006,
            Disk            = 0x00000007,
            DiskFileSystem  = 0x00000008,
            FileSystem      = 0x00000009,
            InPortPort      = 0x0000000a,
            Keyboard        = 0x0000000b,
            Mailslot        = 0x0000000c,
            MidiIn          = 0x0000000d,
            MidiOut         = 0x0000000e,
            Mouse           = 0x0000000f,
            MultiUncProvider = 0x00000010,
            NamedPipe       = 0x00000011,
            Network         = 0x00000012,
            NetworkBrowser  = 0x00000013,
            NetworkFileSystem = 0x00000014,
            Null            = 0x00000015,
            ParallelPort    = 0x00000016,
            PhysicalNetcard = 0x00000017,
            Printer         = 0x00000018,
            Scanner         = 0x00000019,
            SerialMousePort = 0x0000001a,
            SerialPort      = 0x0000001b,
            Screen          = 0x0000001c,
            Sound           = 0x0000001d,
            Streams         = 0x0000001e,
            Tape            = 0x0000001f,
            TapeFileSystem  = 0x00000020,
            Transport       = 0x00000021,
            Unknown         = 0x00000022,
            Video           = 0x00000023,
            VirtualDisk     = 0x00000024,
            WaveIn          = 0x00000025,
            WaveOut         = 0x00000026,
            Port8042        = 0x00000027,
            NetworkRedirector = 0x00000028,
            Battery         = 0x00000029,
            BusExtender     = 0x0000002a,
            Modem           = 0x0000002b,
            Vdm             = 0x0000002c,
            MassStorage     = 0x0000002d,
            Smb             = 0x0000002e,
            Ks              = 0x0000002f,
            Changer         = 0x00000030,
            Smartcard       = 0x00000031,
            Acpi            = 0x00000032,
            Dvd             = 0x00000033,
            FullscreenVideo = 0x00000034,
            DfsFileSystem   = 0x00000035,
            DfsVolume       = 0x00000036,
            Serenum         = 0x00000037,
            Termsrv         = 0x00000038,
            Ksec            = 0x00000039,
            Fips            = 0x0000003a,
            Infiniband      = 0x0000003b,
            Vmbus           = 0x0000003e,
            CryptProvider   = 0x0000003f,
            Wpd             = 0x00000040,
            Bluetooth       = 0x00000041,
            MtComposite     = 0x00000042,
            MtTransport     = 0x00000043,
            Biometric       = 0x00000044,
            Pmi             = 0x00000045
        }

        /// <summary>
        /// Supplies the low two bits of a control code; it is OR-ed in directly, so it must stay
        /// within 0 to 3.
        /// </summary>
        [Flags]
        public enum EMethod : uint
        {
            Buffered        = 0,
            InDirect        = 1,
            OutDirect       = 2,
            Neither         = 3
        }

        /// <summary>
        /// Passed straight through as SetFilePointer's move method. Begin makes the distance an
        /// absolute offset from the start of the device.
        /// </summary>
        public enum EMoveMethod : uint
        {
            Begin           = 0,
            Current         = 1,
            End             = 2
        }

        [Flags]
        public enum EIOControlCode : uint
        {
            /// <summary>
            /// Control codes follow the CTL_CODE layout: device type from bit 16 up, required
            /// access in bits 14-15 (0 any, 1 read, 2 write, 3 both), function number in bits 2-13
            /// and transfer method in bits 0-1. Example: StorageEjectMedia = 0x2D &lt;&lt; 16 | 1
            /// &lt;&lt; 14 | 0x202 &lt;&lt; 2 | 0 = 0x2D4808.
            /// </summary>
            StorageBase = (uint)EFileDevice.MassStorage,

            // File Control Code Base

            StorageCheckVerify = (StorageBase << 16) | (0x0001 << 14) | (0x0200 << 2) | (uint)EMethod.Buffered,
            /// <summary>
            /// Same function as StorageCheckVerify but with access bits 0, so it works on a handle
            /// opened without read rights.
            /// </summary>
            StorageCheckVerify2 = (StorageBase << 16) | (0x0200 << 2) | (uint)EMethod.Buffered,
            StorageMediaRemoval = (StorageBase << 16) | (0x0001 << 14) | (0x0201 << 2) | (uint)EMethod.Buffered,
            StorageEjectMedia = (StorageBase << 16) | (0x0001 << 14) | (0x0202 << 2) | (uint)EMethod.Buffered,
            StorageLoadMedia = (StorageBase << 16) | (0x0001 << 14) | (0x0203 << 2) | (uint)EMethod.Buffered,
            /// <summary>
            /// Same function as StorageLoadMedia but with access bits 0.
            /// </summary>
            StorageLoadMedia2 = (StorageBase << 16) | (0x0203 << 2) | (uint)EMethod.Buffered,
            StorageReserve = (StorageBase << 16) | (0x0001 << 14) | (0x0204 << 2) | (uint)EMethod.Buffered,
            StorageRelease = (StorageBase << 16) | (0x0001 << 14) | (0x0205 << 2) | (uint)EMethod.Buffered,
            StorageFindNewDevices = (StorageBase << 16) | (0x0001 << 14) | (0x0206 << 2) | (uint)EMethod.Buffered,
            StorageEjectionControl = (StorageBase << 16) | (0x0250 << 2) | (uint)EMethod.Buffered,
            StorageMcnControl = (StorageBase << 16) | (0x0251 << 2) | (uint)EMethod.Buffered,
            StorageGetMediaTypes = (StorageBase << 16) | (0x0300 << 2) | (uint)EMethod.Buffered,
            StorageGetMediaTypesEx = (StorageBase << 16) | (0x0301 << 2) | (uint)EMethod.Buffered,
            StorageResetBus = (StorageBase << 16) | (0x0001 << 14) | (0x0400 << 2) | (uint)EMethod.Buffered,
            StorageResetDevice = (StorageBase << 16) | (0x0001 << 14) | (0x0401 << 2) | (uint)EMethod.Buffered,
            StorageGetDeviceNumber = (StorageBase << 16) | (0x0420 << 2) | (uint)EMethod.Buffered,
            StoragePredictFailure = (StorageBase << 16) | (0x0440 << 2) | (uint)EMethod.Buffered,

            /// <summary>
            /// These differ from StorageResetBus and StorageResetDevice only in access bits 3,
            /// which demand both read and write rights.
            /// </summary>
            StorageObsoleteResetBus = (StorageBase << 16) | (0x0003 << 14) | (0x0400 << 2) | (uint)EMethod.Buffered,
            StorageObsoleteResetDevice = (StorageBase << 16) | (0x0003 << 14) | (0x0401 << 2) | (uint)EMethod.Buffered,

            /// <summary>
            /// Disk codes use device type 7, so DiskGetDriveGeometry = 7 &lt;&lt; 16 = 0x70000.
            /// </summary>
            DiskBase = (uint)EFileDevice.Disk,

            DiskGetDriveGeometry = (DiskBase << 16) | (0x0000 << 2) | (uint)EMethod.Buffered,
            DiskGetPartitionInfo = (DiskBase << 16) | (0x0001 << 14) | (0x0001 << 2) | (uint)EMethod.Buffered,
            DiskSetPartitionInfo = (DiskBase << 16) | (0x0003 << 14) | (0x0002 << 2) | (uint)EMethod.Buffered,
            DiskGetDriveLayout = (DiskBase << 16) | (0x0001 << 14) | (0x0003 << 2) | (uint)EMethod.Buffered,
            DiskSetDriveLayout = (DiskBase << 16) | (0x0003 << 14) | (0x0004 << 2) | (uint)EMethod.Buffered,
            DiskVerify = (DiskBase << 16) | (0x0005 << 2) | (uint)EMethod.Buffered,
            DiskFormatTracks = (DiskBase << 16) | (0x0003 << 14) | (0x0006 << 2) | (uint)EMethod.Buffered,
            DiskReassignBlocks = (DiskBase << 16) | (0x0003 << 14) | (0x0007 << 2) | (uint)EMethod.Buffered,
            DiskPerformance = (DiskBase << 16) | (0x0008 << 2) | (uint)EMethod.Buffered,
            DiskIsWritable = (DiskBase << 16) | (0x0009 << 2) | (uint)EMethod.Buffered,
            DiskLogging = (DiskBase << 16) | (0x000a << 2) | (uint)EMethod.Buffered,
            DiskFormatTracksEx = (DiskBase << 16) | (0x0003 << 14) | (0x000b << 2) | (uint)EMethod.Buffered,
            DiskHistogramStructure = (DiskBase << 16) | (0x000c << 2) | (uint)EMethod.Buffered,
            DiskHistogramData = (DiskBase << 16) | (0x000d << 2) | (uint)EMethod.Buffered,
            DiskHistogramReset = (DiskBase << 16) | (0x000e << 2) | (uint)EMethod.Buffered,
            DiskRequestStructure = (DiskBase << 16) | (0x000f << 2) | (uint)EMethod.Buffered,
            DiskRequestData = (DiskBase << 16) | (0x0010 << 2) | (uint)EMethod.Buffered,
            DiskControllerNumber = (DiskBase << 16) | (0x0011 << 2) | (uint)EMethod.Buffered,

            // These are ioctl code for the IDE S.M.A.R.T tool
            DiskSmartGetVersion = (DiskBase << 16) | (0x0001 << 14) | (0x0020 << 2) | (uint)EMethod.Buffered,
            /// <summary>
            /// Access bits 3 mean these need a handle with both read and write rights.
            /// </summary>
            DiskSmartSendDriveCommand = (DiskBase << 16) | (0x0003 << 14) | (0x0021 << 2) | (uint)EMethod.Buffered,
            DiskSmartRcvDriveData = (DiskBase << 16) | (0x0003 << 14) | (0x0022 << 2) | (uint)EMethod.Buffered,

            DiskUpdateDriveSize = (DiskBase << 16) | (0x0003 << 14) | (0x0032 << 2) | (uint)EMethod.Buffered,
            DiskGrowPartition = (DiskBase << 16) | (0x0003 << 14) | (0x0034 << 2) | (uint)EMethod.Buffered,
            DiskGetCacheInformation = (DiskBase << 16) | (0x0001 << 14) | (0x0035 << 2) | (uint)EMethod.Buffered,
            DiskSetCacheInformation = (DiskBase << 16) | (0x0003 << 14) | (0x0036 << 2) | (uint)EMethod.Buffered,

            DiskDeleteDriveLayout = (DiskBase << 16) | (0x0003 << 14) | (0x0040 << 2) | (uint)EMethod.Buffered,
            DiskFormatDrive = (DiskBase << 16) | (0x0003 << 14) | (0x00f3 << 2) | (uint)EMethod.Buffered,
            DiskSenseDevice = (DiskBase << 16) | (0x00f8 << 2) | (uint)EMethod.Buffered,

            DiskCheckVerify = (DiskBase << 16) | (0x0001 << 14) | (0x0200 << 2) | (uint)EMethod.Buffered,
            DiskMediaRemoval = (DiskBase << 16) | (0x0001 << 14) | (0x0201 << 2) | (uint)EMethod.Buffered,
            DiskEjectMedia = (DiskBase << 16) | (0x0001 << 14) | (0x0202 << 2) | (uint)EMethod.Buffered,
            DiskLoadMedia = (DiskBase << 16) | (0x0001 << 14) | (0x0203 << 2) | (uint)EMethod.Buffered,
            DiskReserve = (DiskBase << 16) | (0x0001 << 14) | (0x0204 << 2) | (uint)EMethod.Buffered,
            DiskRelease = (DiskBase << 16) | (0x0001 << 14) | (0x0205 << 2) | (uint)EMethod.Buffered,
            DiskFindNewDevices = (DiskBase << 16) | (0x0001 << 14) | (0x0206 << 2) | (uint)EMethod.Buffered,

            DiskGetMediaTypes = (DiskBase << 16) | (0x0300 << 2) | (uint)EMethod.Buffered,

            /// <summary>
            /// Changer codes use device type 0x30, so ChangerGetParameters = 0x30 &lt;&lt; 16 | 1
            /// &lt;&lt; 14 = 0x304000.
            /// </summary>
            ChangerBase = (uint)EFileDevice.Changer,

            ChangerGetParameters = (ChangerBase << 16) | (0x0001 << 14) | (0x0000 << 2) | (uint)EMethod.Buffered,
            ChangerGetStatus = (ChangerBase << 16) | (0x0001 << 14) | (0x0001 << 2) | (uint)EMethod.Buffered,
            ChangerGetProductData = (ChangerBase << 16) | (0x0001 << 14) | (0x0002 << 2) | (uint)EMethod.Buffered,
            ChangerSetAccess = (ChangerBase << 16) | (0x0003 << 14) | (0x0004 << 2) | (uint)EMethod.Buffered,
            ChangerGetElementStatus = (ChangerBase << 16) | (0x0003 << 14) | (0x0005 << 2) | (uint)EMethod.Buffered,
            ChangerInitializeElementStatus = (ChangerBase << 16) | (0x0001 << 14) | (0x0006 << 2) | (uint)EMethod.Buffered,
            ChangerSetPosition = (ChangerBase << 16) | (0x0001 << 14) | (0x0007 << 2) | (uint)EMethod.Buffered,
            ChangerExchangeMedium = (ChangerBase << 16) | (0x0001 << 14) | (0x0008 << 2) | (uint)EMethod.Buffered,
            ChangerMoveMedium = (ChangerBase << 16) | (0x0001 << 14) | (0x0009 << 2) | (uint)EMethod.Buffered,
            ChangerReinitializeTarget = (ChangerBase << 16) | (0x0001 << 14) | (0x000A << 2) | (uint)EMethod.Buffered,
            ChangerQueryVolumeTags = (ChangerBase << 16) | (0x0003 << 14) | (0x000B << 2) | (uint)EMethod.Buffered,

            /// <summary>
            /// File-system codes use device type 9, so FsctlLockVolume = 9 &lt;&lt; 16 | 6 &lt;&lt;
            /// 2 = 0x90018.
            /// </summary>
            FsctlRequestOplockLevel1 = ((uint)EFileDevice.FileSystem << 16) | (0x0000 << 2) | (uint)EMethod.Buffered,
            FsctlRequestOplockLevel2 = ((uint)EFileDevice.FileSystem << 16) | (0x0001 << 2) | (uint)EMethod.Buffered,
            FsctlRequestBatchOplock = ((uint)EFileDevice.FileSystem << 16) | (0x0002 << 2) | (uint)EMethod.Buffered,
            FsctlOplockBreakAcknowledge = ((uint)EFileDevice.FileSystem << 16) | (0x0003 << 2) | (uint)EMethod.Buffered,
            FsctlOpBatchAckClosePending = ((uint)EFileDevice.FileSystem << 16) | (0x0004 << 2) | (uint)EMethod.Buffered,
            FsctlOplockBreakNotify = ((uint)EFileDevice.FileSystem << 16) | (0x0005 << 2) | (uint)EMethod.Buffered,
            FsctlLockVolume = ((uint)EFileDevice.FileSystem << 16) | (0x0006 << 2) | (uint)EMethod.Buffered,
            FsctlUnlockVolume = ((uint)EFileDevice.FileSystem << 16) | (0x0007 << 2) | (uint)EMethod.Buffered,
            FsctlDismountVolume = ((uint)EFileDevice.FileSystem << 16) | (0x0008 << 2) | (uint)EMethod.Buffered,
            FsctlIsVolumeMounted = ((uint)EFileDevice.FileSystem << 16) | (0x000a << 2) | (uint)EMethod.Buffered,
            FsctlIsPathnameValid = ((uint)EFileDevice.FileSystem << 16) | (0x000b << 2) | (uint)EMethod.Buffered,
            FsctlMarkVolumeDirty = ((uint)EFileDevice.FileSystem << 16) | (0x000c << 2) | (uint)EMethod.Buffered,
            /// <summary>
            /// With method Neither, the driver receives the caller's buffer pointers directly
            /// instead of a system copy.
            /// </summary>
            FsctlQueryRetrievalPointers = ((uint)EFileDevice.FileSystem << 16) | (0x000e << 2) | (uint)EMethod.Neither,
            FsctlGetCompression = ((uint)EFileDevice.FileSystem << 16) | (0x000f << 2) | (uint)EMethod.Buffered,
            FsctlSetCompression = ((uint)EFileDevice.FileSystem << 16) | (0x0003 << 14) | (0x0010 << 2) | (uint)EMethod.Buffered,
            FsctlMarkAsSystemHive = ((uint)EFileDevice.FileSystem << 16) | (0x0013 << 2) | (uint)EMethod.Neither,
            FsctlOplockBreakAckNo2 = ((uint)EFileDevice.FileSystem << 16) | (0x0014 << 2) | (uint)EMethod.Buffered,
            FsctlInvalidateVolumes = ((uint)EFileDevice.FileSystem << 16) | (0x0015 << 2) | (uint)EMethod.Buffered,
            FsctlQueryFatBpb = ((uint)EFileDevice.FileSystem << 16) | (0x0016 << 2) | (uint)EMethod.Buffered,
            FsctlRequestFilterOplock = ((uint)EFileDevice.FileSystem << 16) | (0x0017 << 2) | (uint)EMethod.Buffered,
            FsctlFileSystemGetStatistics = ((uint)EFileDevice.FileSystem << 16) | (0x0018 << 2) | (uint)EMethod.Buffered,
            FsctlGetNtfsVolumeData = ((uint)EFileDevice.FileSystem << 16) | (0x0019 << 2) | (uint)EMethod.Buffered,
            FsctlGetNtfsFileRecord = ((uint)EFileDevice.FileSystem << 16) | (0x001a << 2) | (uint)EMethod.Buffered,
            FsctlGetVolumeBitmap = ((uint)EFileDevice.FileSystem << 16) | (0x001b << 2) | (uint)EMethod.Neither,
            FsctlGetRetrievalPointers = ((uint)EFileDevice.FileSystem << 16) | (0x001c << 2) | (uint)EMethod.Neither,
            FsctlMoveFile = ((uint)EFileDevice.FileSystem << 16) | (0x001d << 2) | (uint)EMethod.Buffered,
            FsctlIsVolumeDirty = ((uint)EFileDevice.FileSystem << 16) | (0x001e << 2) | (uint)EMethod.Buffered,
            FsctlGetHfsInformation = ((uint)EFileDevice.FileSystem << 16) | (0x001f << 2) | (uint)EMethod.Buffered,
            FsctlAllowExtendedDasdIo = ((uint)EFileDevice.FileSystem << 16) | (0x0020 << 2) | (uint)EMethod.Neither,
            FsctlReadPropertyData = ((uint)EFileDevice.FileSystem << 16) | (0x0021 << 2) | (uint)EMethod.Neither,
            FsctlWritePropertyData = ((uint)EFileDevice.FileSystem << 16) | (0x0022 << 2) | (uint)EMethod.Neither,
            FsctlFindFilesBySid = ((uint)EFileDevice.FileSystem << 16) | (0x0023 << 2) | (uint)EMethod.Neither,
            FsctlDumpPropertyData = ((uint)EFileDevice.FileSystem << 16) | (0x0025 << 2) | (uint)EMethod.Neither,
            FsctlSetObjectId = ((uint)EFileDevice.FileSystem << 16) | (0x0026 << 2) | (uint)EMethod.Buffered,
            FsctlGetObjectId = ((uint)EFileDevice.FileSystem << 16) | (0x0027 << 2) | (uint)EMethod.Buffered,
            FsctlDeleteObjectId = ((uint)EFileDevice.FileSystem << 16) | (0x0028 << 2) | (uint)EMethod.Buffered,
            FsctlSetReparsePoint = ((uint)EFileDevice.FileSystem << 16) | (0x0029 << 2) | (uint)EMethod.Buffered,
            FsctlGetReparsePoint = ((uint)EFileDevice.FileSystem << 16) | (0x002a << 2) | (uint)EMethod.Buffered,
            FsctlDeleteReparsePoint = ((uint)EFileDevice.FileSystem << 16) | (0x002b << 2) | (uint)EMethod.Buffered,
            FsctlEnumUsnData = ((uint)EFileDevice.FileSystem << 16) | (0x002c << 2) | (uint)EMethod.Neither,
            FsctlSecurityIdCheck = ((uint)EFileDevice.FileSystem << 16) | (0x0001 << 14) | (0x002d << 2) | (uint)EMethod.Neither,
            FsctlReadUsnJournal = ((uint)EFileDevice.FileSystem << 16) | (0x002e << 2) | (uint)EMethod.Neither,
            FsctlSetObjectIdExtended = ((uint)EFileDevice.FileSystem << 16) | (0x002f << 2) | (uint)EMethod.Buffered,
            FsctlCreateOrGetObjectId = ((uint)EFileDevice.FileSystem << 16) | (0x0030 << 2) | (uint)EMethod.Buffered,
            FsctlSetSparse = ((uint)EFileDevice.FileSystem << 16) | (0x0031 << 2) | (uint)EMethod.Buffered,
            /// <summary>
            /// Access bits 2 require write rights only.
            /// </summary>
            FsctlSetZeroData = ((uint)EFileDevice.FileSystem << 16) | (0x0002 << 14) | (0x0032 << 2) | (uint)EMethod.Buffered,
            FsctlQueryAllocatedRanges = ((uint)EFileDevice.FileSystem << 16) | (0x0001 << 14) | (0x0033 << 2) | (uint)EMethod.Neither,
            FsctlEnableUpgrade = ((uint)EFileDevice.FileSystem << 16) | (0x0002 << 14) | (0x0034 << 2) | (uint)EMethod.Buffered,

            FsctlSetEncryption = ((uint)EFileDevice.FileSystem << 16) | (0x0035 << 2) | (uint)EMethod.Neither,
            FsctlEncryptionFsctlIo = ((uint)EFileDevice.FileSystem << 16) | (0x0036 << 2) | (uint)EMethod.Neither,
            FsctlWriteRawEncrypted = ((uint)EFileDevice.FileSystem << 16) | (0x0037 << 2) | (uint)EMethod.Neither,
            FsctlReadRawEncrypted = ((uint)EFileDevice.FileSystem << 16) | (0x0038 << 2) | (uint)EMethod.Neither,
            FsctlCreateUsnJournal = ((uint)EFileDevice.FileSystem << 16) | (0x0039 << 2) | (uint)EMethod.Neither,
            FsctlReadFileUsnData = ((uint)EFileDevice.FileSystem << 16) | (0x003a << 2) | (uint)EMethod.Neither,
            FsctlWriteUsnCloseRecord = ((uint)EFileDevice.FileSystem << 16) | (0x003b << 2) | (uint)EMethod.Neither,
            FsctlExtendVolume = ((uint)EFileDevice.FileSystem << 16) | (0x003c << 2) | (uint)EMethod.Buffered,
            FsctlQueryUsnJournal = ((uint)EFileDevice.FileSystem << 16) | (0x003d << 2) | (uint)EMethod.Buffered,
            FsctlDeleteUsnJournal = ((uint)EFileDevice.FileSystem << 16) | (0x003e << 2) | (uint)EMethod.Buffered,
            FsctlMarkHandle = ((uint)EFileDevice.FileSystem << 16) | (0x003f << 2) | (uint)EMethod.Buffered,
            FsctlSisCopyFile = ((uint)EFileDevice.FileSystem << 16) | (0x0040 << 2) | (uint)EMethod.Buffered,
            FsctlSisLinkFiles = ((uint)EFileDevice.FileSystem << 16) | (0x0003 << 14) | (0x0041 << 2) | (uint)EMethod.Buffered,
            FsctlHsmMsg = ((uint)EFileDevice.FileSystem << 16) | (0x0003 << 14) | (0x0042 << 2) | (uint)EMethod.Buffered,
            FsctlNssControl = ((uint)EFileDevice.FileSystem << 16) | (0x0002 << 14) | (0x0043 << 2) | (uint)EMethod.Buffered,
            FsctlHsmData = ((uint)EFileDevice.FileSystem << 16) | (0x0003 << 14) | (0x0044 << 2) | (uint)EMethod.Neither,
            FsctlRecallFile = ((uint)EFileDevice.FileSystem << 16) | (0x0045 << 2) | (uint)EMethod.Neither,
            FsctlNssRcontrol = ((uint)EFileDevice.FileSystem << 16) | (0x0001 << 14) | (0x0046 << 2) | (uint)EMethod.Buffered,

            /// <summary>
            /// Brightness codes use device type 0x23, so VideoQuerySupportedBrightness = 0x23
            /// &lt;&lt; 16 | 0x125 &lt;&lt; 2 = 0x230494.
            /// </summary>
            VideoQuerySupportedBrightness = ((uint)EFileDevice.Video << 16) | (0x0125 << 2) | (uint)EMethod.Buffered,
            VideoQueryDisplayBrightness = ((uint)EFileDevice.Video << 16) | (0x0126 << 2) | (uint)EMethod.Buffered,
            VideoSetDisplayBrightness = ((uint)EFileDevice.Video << 16) | (0x0127 << 2) | (uint)EMethod.Buffered,

            // IoControl Commands
            // http://msdn.microsoft.com/en-us/library/ff545225(v=VS.85).aspx#iocontrol_commands
            CDRomBase = (uint)EFileDevice.CDRom,
            /// <summary>
            /// These are the codes this class sends. CDRomReadTOC = 2 &lt;&lt; 16 | 1 &lt;&lt; 14 =
            /// 0x24000, and CDRomReadTOCEx = 0x24000 | 0x15 &lt;&lt; 2 = 0x24054. Both carry read
            /// access bits, so the handle must have read rights.
            /// </summary>
            CDRomReadTOC = (CDRomBase << 16) | (0x0001 << 14) | (0x0000 << 2) | (uint)EMethod.Buffered,
            CDRomReadTOCEx = (CDRomBase << 16) | (0x0001 << 14) | (0x0015 << 2) | (uint)EMethod.Buffered,
            CDRomGetDriveGeometry = (CDRomBase << 16) | (0x0001 << 14) | (0x0014 << 2) | (uint)EMethod.Buffered
        }

        /// <summary>
        /// SetLastError = true keeps the Win32 error so Marshal.GetLastWin32Error can read it after
        /// the call. A failed open comes back as a handle whose IsInvalid is true, not as an
        /// exception.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern SafeOpticalDriveHandle CreateFile(String fileName, EFileAccess desiredAccess, EFileShare shareMode, IntPtr securityAttributes, ECreationDisposition creationDisposition, EFileAttributes flags, IntPtr template);

        /// <summary>
        /// This overload takes raw buffers; pass IntPtr.Zero with size 0 when a code has no input
        /// or no output.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeviceIoControl(SafeOpticalDriveHandle deviceHandle, EIOControlCode ioControlCode, IntPtr inBuffer, Int32 inBufferSize, IntPtr outBuffer, Int32 outBufferSize, ref Int32 bytesReturned, IntPtr overlapped);

        /// <summary>
        /// A ref bool is marshalled as a 4-byte Win32 BOOL. With inBufferSize 1 the driver reads
        /// only its first byte, which on little-endian Windows holds 1 for true and 0 for false.
        /// That is why this overload suits codes whose only input is a one-byte flag.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeviceIoControl(SafeOpticalDriveHandle deviceHandle, EIOControlCode ioControlCode, ref bool inBuffer, Int32 inBufferSize, IntPtr outBuffer, Int32 outBufferSize, ref Int32 bytesReturned, IntPtr overlapped);

        /// <summary>
        /// Returns the low 32 bits of the new position and writes the high 32 bits back into
        /// distanceToMoveHigh.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint SetFilePointer(SafeOpticalDriveHandle deviceHandle, uint distanceToMove, ref uint distanceToMoveHigh, EMoveMethod moveMethod);

        /// <summary>
        /// Every call here passes IntPtr.Zero for overlapped, so reads are synchronous and block
        /// until the device returns data or fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadFile(
          SafeOpticalDriveHandle deviceHandle,
          IntPtr buffer,
          Int32 numberOfBytesToRead,
          ref Int32 numberOfBytesRead,
          IntPtr overlapped);

        // invalid file pointer value
        private static UInt64 INVALID_SET_FILE_POINTER = UInt32.MaxValue;
        /// <summary>
        /// This is the user-data size of one sector. Every byte offset and buffer size below is a
        /// multiple of it, so sector N starts at byte N * 2048.
        /// </summary>
        private static Int32 OPTICAL_DISC_SECTOR_SIZE = 2048;

        /// <summary>
        /// Opens with read access and read sharing, so other readers can hold the device at the
        /// same time. An invalid handle becomes a Win32Exception here, so callers never receive
        /// one.
        /// </summary>
        private static SafeOpticalDriveHandle OpenRO(string devicePath)
        {
            SafeOpticalDriveHandle handle = CreateFile(devicePath, EFileAccess.GenericRead, EFileShare.Read, IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.None, IntPtr.Zero);
            if (handle.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return handle;
        }

        /// <summary>
        /// Requests both read and write rights. Share None asks
        /// for exclusive use of the device. Failure throws as in OpenRO.
        /// </summary>
        private static SafeOpticalDriveHandle OpenRW(string devicePath)
        {
            SafeOpticalDriveHandle handle = CreateFile(devicePath, EFileAccess.GenericRead | EFileAccess.GenericWrite, EFileShare.None, IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.None, IntPtr.Zero);
            if (handle.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return handle;
        }

        /// <summary>
        /// Gets the handle of the device path passed. CD/DVD and Blu-ray drives only.
        /// </summary>
        /// <param name="devicePath">If low-level is false, then 'devicePath' can be the drive letter (e.g. D:). If low-level is true, then 'devicePath' must be the fully-qualified device path (\\.\CdRomN).</param>
        /// <param name="readOnly">If true, then device is opened READ-ONLY, READ-WRITE otherwise.</param>
        /// <param name="lowLevel">If false, the high-level handle is returned. If true, the low-level handle is returned.</param>
        /// <returns>Returns an intPtr to the device handle.</returns>
        public static SafeOpticalDriveHandle Open(string devicePath, Boolean readOnly = true, Boolean lowLevel = false)
        {            
            // lowLevel picks which DeviceUtilities helper turns the argument into a device path,
            // and readOnly picks OpenRO or OpenRW. Every path throws Win32Exception when
            // CreateFile fails, so a returned handle is always valid.
            if (lowLevel)
            {
                if (readOnly)
                {
                    return OpenRO(DeviceUtilities.GetCDROMDevicePathFromDriveLetter(devicePath));
                }
                return OpenRW(DeviceUtilities.GetCDROMDevicePathFromDriveLetter(devicePath));
            }

            if (readOnly)
            {
                return OpenRO(DeviceUtilities.PrepareDevicePath(devicePath));
            }
            return OpenRW(DeviceUtilities.PrepareDevicePath(devicePath));
        }

        /// <summary>
        /// Returns if the device handle is open and valid.
        /// </summary>
        /// <param name="deviceHandle">Device handle to check.</param>
        /// <returns>True if the device is open and valid, false otherwise.</returns>
        public static bool IsOpen(SafeOpticalDriveHandle deviceHandle)
        {
            // This never throws: a null, closed or invalid handle each give false, so callers can
            // test a handle before any native call.
            if (deviceHandle == null)
            {
                return false;
            }
            if (deviceHandle.IsClosed)
            {
                return false;
            }
            if (deviceHandle.IsInvalid)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the device handle.
        /// </summary>
        /// <param name="deviceHandle">Device handle to close.</param>
        public static void Close(SafeOpticalDriveHandle deviceHandle)
        {
            // A null handle is ignored. After closing, the native handle is released and this
            // object cannot be used for further calls.
            if (deviceHandle == null)
            {
                return;
            }
            deviceHandle.Close();
        }

        /// <summary>
        /// Loads the disc tray. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="deviceHandle">The opened device handle.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Load(SafeOpticalDriveHandle deviceHandle)
        {
            if (!IsOpen(deviceHandle))
            {
                return false;
            }

            // Load, Eject and the lock calls return no output data; bytesReturned exists only to
            // fill the signature.
            Int32 bytesReturned = 0;
            // On failure this returns false and leaves the reason in GetLastWin32Error instead of
            // throwing.
            return DeviceIoControl(deviceHandle, EIOControlCode.StorageLoadMedia, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
        }

        /// <summary>
        /// Loads the disc tray. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Load(string driveLetter)
        {
            // Opens its own read-only handle for this one call and closes it on leaving the using
            // block. A failed open throws Win32Exception rather than returning false.
            using (SafeOpticalDriveHandle handle = OpenRO(DeviceUtilities.PrepareDevicePath(driveLetter)))
            {
                if (IsOpen(handle))
                {
                    return Load(handle);
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the disc tray. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="drive">The DriveInfo object.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Load(DriveInfo drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }
            if (string.IsNullOrEmpty(drive.Name))
            {
                throw new ArgumentNullException("driveLetter");
            }
            // drive.Name is a root such as "D:\", so Substring(0, 1) passes just "D" to the string
            // overload.
            return Load(drive.Name.Substring(0, 1));
        }

        /// <summary>
        /// Ejects the disc tray if possible. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="deviceHandle">The opened device handle.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Eject(SafeOpticalDriveHandle deviceHandle)
        {
            if (!IsOpen(deviceHandle))
            {
                return false;
            }

            Int32 bytesReturned = 0;
            // A tray held by a removal lock makes this return false, with the reason left in
            // GetLastWin32Error.
            return DeviceIoControl(deviceHandle, EIOControlCode.StorageEjectMedia, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
        }

        /// <summary>
        /// Ejects the disc tray if possible. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Eject(string driveLetter)
        {
            // Uses the same per-call handle as Load(string).
            using (SafeOpticalDriveHandle handle = OpenRO(DeviceUtilities.PrepareDevicePath(driveLetter)))
            {
                if (IsOpen(handle))
                {
                    return Eject(handle);
                }
            }
            return false;
        }

        /// <summary>
        /// Ejects the disc tray if possible. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="drive">A DriveInfo object.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Eject(DriveInfo drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }
            if (string.IsNullOrEmpty(drive.Name))
            {
                throw new ArgumentNullException("driveLetter");
            }
            // Reduces the drive root to its letter, as Load(DriveInfo) does.
            return Eject(drive.Name.Substring(0, 1));
        }

        /// <summary>
        /// Locks the drive in case of eject request, the drive will refuse to eject and leave a device busy error message corresponding to busy device. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="deviceHandle">The opened device handle.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Lock(SafeOpticalDriveHandle deviceHandle)
        {
            if (!IsOpen(deviceHandle))
            {
                return false;
            }

            Int32 bytesReturned = 0;
            // true prevents media removal. Windows ties such a lock to the handle that set it, so
            // it lasts only while that handle stays open.
            bool persistent = true;
            // inBufferSize 1 matches the one-byte flag of the removal request.
            return DeviceIoControl(deviceHandle, EIOControlCode.StorageMediaRemoval, ref persistent, 1, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
        }

        /// <summary>
        /// Locks the drive in case of eject request, the drive will refuse to eject and leave a device busy error message corresponding to busy device. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Lock(string driveLetter)
        {
            // The lock lasts while its handle is open, so the handle is kept until Unlock(string).
            SafeOpticalDriveHandle handle = OpenRO(DeviceUtilities.PrepareDevicePath(driveLetter));
            if (IsOpen(handle) && Lock(handle))
            {
                lock (_lockHandles)
                {
                    SafeOpticalDriveHandle previous;
                    if (_lockHandles.TryGetValue(driveLetter, out previous))
                    {
                        previous.Dispose();
                    }
                    _lockHandles[driveLetter] = handle;
                }
                return true;
            }
            handle.Dispose();
            return false;
        }

        /// <summary>
        /// Locks the drive in case of eject request, the drive will refuse to eject and leave a device busy error message corresponding to busy device. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="drive">The DriveInfo object.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Lock(DriveInfo drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }
            if (string.IsNullOrEmpty(drive.Name))
            {
                throw new ArgumentNullException("driveLetter");
            }
            // Reduces the drive root to its letter, as Load(DriveInfo) does.
            return Lock(drive.Name.Substring(0, 1));
        }

        /// <summary>
        /// Unlocks the drive in case of eject request, allowing it to unload the media and eject on user request. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="deviceHandle">The opened device handle.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Unlock(SafeOpticalDriveHandle deviceHandle)
        {
            if (!IsOpen(deviceHandle))
            {
                return false;
            }

            Int32 bytesReturned = 0;
            // false lifts the removal prevention set through this handle.
            bool persistent = false;
            return DeviceIoControl(deviceHandle, EIOControlCode.StorageMediaRemoval, ref persistent, 1, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
        }

        /// <summary>
        /// Unlocks the drive in case of eject request, allowing it to unload the media and eject on user request. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Unlock(string driveLetter)
        {
            lock (_lockHandles)
            {
                SafeOpticalDriveHandle held;
                if (_lockHandles.TryGetValue(driveLetter, out held))
                {
                    _lockHandles.Remove(driveLetter);
                    using (held)
                    {
                        return Unlock(held);
                    }
                }
            }
            using (SafeOpticalDriveHandle handle = OpenRO(DeviceUtilities.PrepareDevicePath(driveLetter)))
            {
                if (IsOpen(handle))
                {
                    return Unlock(handle);
                }
            }
            return false;
        }

        /// <summary>
        /// Unlocks the drive in case of eject request, allowing it to unload the media and eject on user request. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="drive">The DriveInfo object.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Unlock(DriveInfo drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }
            if (string.IsNullOrEmpty(drive.Name))
            {
                throw new ArgumentNullException("driveLetter");
            }
            // Reduces the drive root to its letter, as Load(DriveInfo) does.
            return Unlock(drive.Name.Substring(0, 1));
        }

        /// <summary>
        /// Checks if disc is present in drive. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="deviceHandle">The opened device handle.</param>
        /// <returns><code>true</code> if a disc is present, <code>false</code> otherwise.</returns>
        public static bool IsDiscPresent(SafeOpticalDriveHandle deviceHandle)
        {
            if (!IsOpen(deviceHandle))
            {
                return false;
            }

            IntPtr tocData = IntPtr.Zero;
            // 1024 bytes holds a full TOC. A 4-byte header plus 8 bytes for each of up to 99
            // tracks and the lead-out is 4 + 100 * 8 = 804 bytes.
            Byte[] buffer = new Byte[1024];

            try
            {
                tocData = Marshal.AllocHGlobal(1024);
                // AllocHGlobal does not clear memory, so the zeroed managed array is copied in to
                // start the output block from known contents.
                Marshal.Copy(buffer, 0, tocData, buffer.Length);

                Int32 bytesReturned = 0;
                bool retVal = DeviceIoControl(deviceHandle, EIOControlCode.CDRomReadTOC, IntPtr.Zero, 0, tocData, 1024, ref bytesReturned, IntPtr.Zero);
                // The error is read straight after DeviceIoControl, before any other native call
                // can replace it.
                int lastError = Marshal.GetLastWin32Error();
                // Error 21 is the one failure treated as an answer: it returns false, meaning no
                // disc, instead of throwing.
                if (lastError == 21)
                {
                    return false;
                }
                // Any other non-zero error becomes a Win32Exception.
                if (lastError > 0)
                {
                    throw new Win32Exception(lastError);
                }
                // A readable TOC is taken as proof of a disc; the TOC contents themselves are not
                // examined.
                return retVal;
            }
            finally
            {
                // Runs on every exit, including the early return and the throw, so the 1024-byte
                // native block never outlives the call.
                Marshal.FreeHGlobal(tocData);
            }
        }

        /// <summary>
        /// Checks if disc is present in drive. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <returns><code>true</code> if a disc is present, <code>false</code> otherwise.</returns>
        public static bool IsDiscPresent(string driveLetter)
        {
            // Opens its own read-only handle; a drive that cannot be opened throws instead of
            // reporting no disc.
            using (SafeOpticalDriveHandle handle = OpenRO(DeviceUtilities.PrepareDevicePath(driveLetter)))
            {
                if (IsOpen(handle))
                {
                    return IsDiscPresent(handle);
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if disc is present in drive. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="drive">The DriveInfo object.</param>
        /// <returns><code>true</code> if a disc is present, <code>false</code> otherwise.</returns>
        public static bool IsDiscPresent(DriveInfo drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }
            if (string.IsNullOrEmpty(drive.Name))
            {
                throw new ArgumentNullException("driveLetter");
            }
            // Reduces the drive root to its letter, as Load(DriveInfo) does.
            return IsDiscPresent(drive.Name.Substring(0, 1));
        }

        /// <summary>
        /// Reads the TOC with CDRomReadTOCEx and derives the readable sector range from it. Both
        /// outs stay 0 when the handle is not open, on error 21, or when no descriptor matches.
        /// Other errors throw.
        /// </summary>
        public static bool GetSectorRange(SafeOpticalDriveHandle deviceHandle, out long firstSector, out long lastSector)
        {
            // Out parameters must be set before any return, so both start at 0 and keep that value
            // on every early exit.
            firstSector = 0;
            lastSector = 0;

            if (!IsOpen(deviceHandle))
            {
                return false;
            }

            IntPtr tocData = IntPtr.Zero, trackData = IntPtr.Zero;
            byte[] buffer = new byte[1024];

            try
            {
                tocData = Marshal.AllocHGlobal(1024);
                Marshal.Copy(buffer, 0, tocData, buffer.Length);

                // The 4-byte request block is zeroed from the same managed array. All-zero fields
                // ask for the plain TOC format with addresses as sector numbers rather than
                // minutes, seconds and frames.
                trackData = Marshal.AllocHGlobal(4);
                Marshal.Copy(buffer, 0, trackData, 4);

                Int32 bytesReturned = 0;
                // Input is the 4-byte request; output is up to 1024 bytes of TOC data.
                bool retVal = DeviceIoControl(deviceHandle, EIOControlCode.CDRomReadTOCEx, trackData, 4, tocData, 1024, ref bytesReturned, IntPtr.Zero);
                int lastError = Marshal.GetLastWin32Error();
                if (lastError == 21)
                {
                    return false;
                }
                if (lastError > 0)
                {
                    throw new Win32Exception(lastError);
                }

                /// Info from
                /// http://ubuntuforums.org/showthread.php?t=796644
                /// http://www.systsoft.com/Format.htm
                int len = Utilities.SwapBytes(Marshal.ReadInt16(tocData));
                byte Session  = Marshal.ReadByte(tocData, 2);
                byte Reserved = Marshal.ReadByte(tocData, 3);

                // Descriptors start after the 4-byte header. The header's length field counts only
                // the bytes after itself, so the data ends at len + 2. Example: one track plus the
                // lead-out gives len = 2 + 2 * 8 = 18, with descriptors at offsets 4 and 12, and
                // the loop stops at 20.
                int i = 4;
                while (i < len + 2)
                {
                    byte SessionNumber = Marshal.ReadByte(tocData, i);
                    byte Control  = Marshal.ReadByte(tocData, i + 1);
                    byte ADR = Marshal.ReadByte(tocData, i + 2);
                    byte TrackNumber = Marshal.ReadByte(tocData, i + 3);
                    // Each descriptor holds a big-endian 32-bit sector address at offset 4. TOC
                    // fields are big-endian, so this address and the length above both go through
                    // Utilities.SwapBytes before use. i then steps to the next 8-byte descriptor.
                    Int64 Lba = Utilities.SwapBytes(Marshal.ReadInt32(tocData, i + 4));
                    i += 8;

                    // The byte read as ADR sits at descriptor offset 2. A value of 1 there makes
                    // firstSector the start address of that descriptor; a later match would
                    // overwrite an earlier one.
                    if (ADR == 0x01)
                    {
                        // Get start offset of the first sector.
                        firstSector = Lba;
                    }
                    // 0xAA marks the lead-out, which begins just past the last readable sector. A
                    // lead-out starting at 300000 gives lastSector 299999.
                    if (ADR == 0xAA)
                    {
                        // Get start offset of the last sector, without the lead-out area.
                        lastSector = Lba - 1;
                    }
                }

                // The outs are filled only by matching descriptors, so a true result can still
                // come with a 0..0 range.
                return retVal;
            }
            finally
            {
                // FreeHGlobal ignores IntPtr.Zero, so both frees run without harm even when an
                // allocation threw before its pointer was set.
                Marshal.FreeHGlobal(trackData);
                Marshal.FreeHGlobal(tocData);
            }
        }

        /// <summary>
        /// Gets the range of sectors used on the current disc in the drive. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <param name="firstSector">A long for the first sector offset.</param>
        /// <param name="lastSector">A long for the last sector offset.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool GetSectorRange(string driveLetter, out long firstSector, out long lastSector)
        {
            // The outs are set first because C# requires them assigned before the return false
            // below.
            firstSector = 0;
            lastSector = 0;
            using (SafeOpticalDriveHandle handle = OpenRO(DeviceUtilities.PrepareDevicePath(driveLetter)))
            {
                if (IsOpen(handle))
                {
                    return GetSectorRange(handle, out firstSector, out lastSector);
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the range of sectors used on the current disc in the drive. Requires the device handle returned by <see cref="Open"/> using either <code>string</code> or <code>DriveInfo</code>.
        /// Using low-level handle will always fail.
        /// </summary>
        /// <param name="drive">The DriveInfo objct.</param>
        /// <param name="firstSector">A long for the first sector offset.</param>
        /// <param name="lastSector">A long for the last sector offset.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool GetSectorRange(DriveInfo drive, out long firstSector, out long lastSector)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }
            if (string.IsNullOrEmpty(drive.Name))
            {
                throw new ArgumentNullException("driveLetter");
            }
            firstSector = 0;
            lastSector = 0;
            // Reduces the drive root to its letter, as Load(DriveInfo) does.
            return GetSectorRange(drive.Name.Substring(0, 1), out firstSector, out lastSector);
        }

        /// <summary>
        /// Moves the built-in file pointer to the sector of interest. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <param name="logicalBlockAddress">The logical block address on the disc; this is the same as a sector.</param>
        /// <returns><code>true</code> if successful, <code>false</code> otherwise.</returns>
        public static bool Sector_Seek(SafeOpticalDriveHandle deviceHandle, UInt64 logicalBlockAddress)
        {
            // Only moves the handle's file pointer; nothing is read. Returns false only for a
            // handle that is not open and throws Win32Exception when the move fails.
            if (!IsOpen(deviceHandle))
            {
                return false;
            }

            /// Each sector  is OPTICAL_DISC_SECTOR_SIZE long so find the byte offset of the location of interest.
            Int64 byteOffset = (Int64)logicalBlockAddress * OPTICAL_DISC_SECTOR_SIZE;

            // The 64-bit byte offset is split into the two 32-bit halves that SetFilePointer
            // takes. Example: sector 3,000,000 is 6,144,000,000 bytes, which gives high 1 and low
            // 1,849,032,704.
            UInt32 distanceToMoveLow = (UInt32)((byteOffset & 0x00000000FFFFFFFF));
            UInt32 distanceToMoveHigh = (UInt32)((byteOffset & unchecked((Int64)0xFFFFFFFF00000000)) >> 32);

            // The return value is the low half of the new position, and distanceToMoveHigh
            // receives the high half.
            distanceToMoveLow = SetFilePointer(deviceHandle, distanceToMoveLow, ref distanceToMoveHigh, EMoveMethod.Begin);
            int lastError = Marshal.GetLastWin32Error();
            // 0xFFFFFFFF is also a valid low half for some offsets. So only that value together
            // with a non-zero last error counts as a failed move.
            if (distanceToMoveLow == INVALID_SET_FILE_POINTER && lastError != 0)
            {
                throw new Win32Exception(lastError);
            }

            return true;
        }

        /// <summary>
        /// Reads a sector from the current file pointer. The file pointer must be moved to the location of interest before calling this function, see <see cref="Sector_Seek"/> on how to do that. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <returns>A byte[OPTICAL_DISC_SECTOR_SIZE] array.</returns>
        public static byte[] Sector_Read(SafeOpticalDriveHandle deviceHandle)
        {
            // Reads from wherever the file pointer was left, normally by Sector_Seek. Returns null
            // for a handle that is not open or a failure with no error code, and throws for a
            // failure that has one.
            if (!IsOpen(deviceHandle))
            {
                return null;
            }

            IntPtr sectorBuffer = IntPtr.Zero;
            try
            {
                // Room for exactly one sector; the finally block frees it on every path.
                sectorBuffer = Marshal.AllocHGlobal(OPTICAL_DISC_SECTOR_SIZE);

                Int32 bytesRead = 0;
                bool bResult = ReadFile(deviceHandle, sectorBuffer, OPTICAL_DISC_SECTOR_SIZE, ref bytesRead, IntPtr.Zero);
                if (bResult)
                {
                    // The array is sized to bytesRead, so a short read gives fewer than 2048
                    // bytes, possibly 0.
                    byte[] sector = new byte[bytesRead];
                    Marshal.Copy(sectorBuffer, sector, 0, bytesRead);
                    return sector;
                }
                int lastError = Marshal.GetLastWin32Error();
                if (lastError > 0)
                {
                    throw new Win32Exception(lastError);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(sectorBuffer);
            }
            return null;
        }

        /// <summary>
        /// Reads a sector from the current file pointer. The file pointer must be moved to the location of interest before calling this function, see <see cref="Sector_Seek"/> on how to do that. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <param name="stream">Any valid <code>Stream</code>.</param>
        /// <returns>A <code>int</code> with the number of sectors written or <code>0</code>.</returns>
        public static int Sector_Read(SafeOpticalDriveHandle deviceHandle, Stream stream)
        {
            // The stream is checked before the device is touched, so a null stream throws without
            // moving the file pointer.
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            byte[] buffer = Sector_Read(deviceHandle);
            if (buffer == null)
            {
                return 0;
            }

            stream.Write(buffer, 0, buffer.Length);
            // Only whole sectors are counted. 2048 bytes give 1, and a short read of 1000 bytes is
            // still written but gives 0.
            return buffer.Length / OPTICAL_DISC_SECTOR_SIZE;
        }

        /// <summary>
        /// Utility function that combines <see cref="Sector_Seek"/> and <see cref="Sector_Read"/>. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <param name="logicalBlockAddress">The logical block address on the disc; this is the same as a sector.</param>
        /// <returns>The sector's data, an array of OPTICAL_DISC_SECTOR_SIZE bytes.</returns>
        public static byte[] Sector_SeekAndRead(SafeOpticalDriveHandle deviceHandle, UInt64 logicalBlockAddress)
        {
            // A failed move throws inside Sector_Seek, so its false result means only that the
            // handle was not open.
            if (Sector_Seek(deviceHandle, logicalBlockAddress))
            {
                return Sector_Read(deviceHandle);
            }
            return null;
        }

        /// <summary>
        /// Reads a sector from the current file pointer and writes it to the <code>Stream</code>. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <param name="logicalBlockAddress">The logical block address on the disc; this is the same as a sector.</param>
        /// <param name="stream">Any valid <code>Stream</code>.</param>
        /// <returns>A <code>int</code> with the number of sectors written or <code>0</code>.</returns>
        public static int Sector_SeekAndRead(SafeOpticalDriveHandle deviceHandle, UInt64 logicalBlockAddress, Stream stream)
        {
            if (Sector_Seek(deviceHandle, logicalBlockAddress))
            {
                return Sector_Read(deviceHandle, stream);
            }
            return 0;
        }

        /// <summary>
        /// Reads a specified number of sectors from the current file pointer. The file pointer must be moved to the location of interest before calling this function, see <see cref="Sector_Seek"/> on how to do that. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <param name="numberOfSectors">The number of sectors you want read back (2048 bytes each).</param>
        /// <returns>An array of bytes full of data.</returns>
        public static byte[] Sectors_Read(SafeOpticalDriveHandle deviceHandle, Int32 numberOfSectors)
        {
            // The byte count 2048 * numberOfSectors is computed in Int32. It stays valid up to
            // 1,048,575 sectors (2,147,481,600 bytes); at 1,048,576 it passes Int32.MaxValue.
            if (!IsOpen(deviceHandle))
            {
                return null;
            }

            IntPtr sectorBuffer = IntPtr.Zero;
            try
            {
                // One native block sized for the whole request, filled by a single ReadFile.
                sectorBuffer = Marshal.AllocHGlobal(OPTICAL_DISC_SECTOR_SIZE * numberOfSectors);
                Int32 bytesRead = 0;
                bool bResult = ReadFile(deviceHandle, sectorBuffer, OPTICAL_DISC_SECTOR_SIZE * numberOfSectors, ref bytesRead, IntPtr.Zero);
                if (bResult)
                {
                    // Sized to bytesRead, since the device may return fewer bytes than requested.
                    byte[] sector = new byte[bytesRead];
                    Marshal.Copy(sectorBuffer, sector, 0, bytesRead);
                    return sector;
                }
                int lastError = Marshal.GetLastWin32Error();
                if (lastError > 0)
                {
                    throw new Win32Exception(lastError);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(sectorBuffer);
            }
            return null;
        }

        /// <summary>
        /// Reads a specified number of sectors from the current file pointer and writes it to the <code>Stream</code>. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <param name="numberOfSectors">The number of sectors you want read back (2048 bytes each).</param>
        /// <param name="stream">Any valid <code>Stream</code>.</param>
        /// <returns>A <code>int</code> with the number of sectors written or <code>0</code>.</returns>
        public static int Sectors_Read(SafeOpticalDriveHandle deviceHandle, Int32 numberOfSectors, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            byte[] buffer = Sectors_Read(deviceHandle, numberOfSectors);
            if (buffer == null)
            {
                return 0;
            }

            stream.Write(buffer, 0, buffer.Length);
            // This is integer division. 131072 bytes count as 64 sectors, while a trailing partial
            // sector is written to the stream but not counted.
            return buffer.Length / OPTICAL_DISC_SECTOR_SIZE;
        }

        /// <summary>
        /// Utility function that combines <see cref="Sector_Seek"/> and <see cref="Sectors_Read"/>. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <param name="logicalBlockAddress">The logical block address on the disc; this is the same as a sector.</param>
        /// <param name="numberOfSectors">The number of sectors you want read back (2048 bytes each).</param>
        /// <returns>An array of bytes full of data.</returns>
        public static byte[] Sectors_SeekAndRead(SafeOpticalDriveHandle deviceHandle, ulong logicalBlockAddress, Int32 numberOfSectors)
        {
            // Same seek behaviour as Sector_SeekAndRead; only the read length differs.
            if (Sector_Seek(deviceHandle, logicalBlockAddress))
            {
                return Sectors_Read(deviceHandle, numberOfSectors);
            }
            return null;
        }

        /// <summary>
        /// Utility function that combines the execution of <see cref="Sector_Seek"/> and <see cref="Sectors_Read"/>, then writes the data to the stream. Requires device handle <see cref="Open(String, Boolean, Boolean)"/> with 'lowLevel' equal <code>True</code> (see that command for more details).
        /// </summary>
        /// <param name="deviceHandle">The low-level device Handle.</param>
        /// <param name="logicalBlockAddress">The logical block address on the disc; this is the same as a sector.</param>
        /// <param name="numberOfSectors">The number of sectors you want read back (2048 bytes each).</param>
        /// <param name="stream">Any valid <code>Stream</code>.</param>
        /// <returns>A <code>int</code> with the number of sectors written or <code>0</code>.</returns>
        public static int Sectors_SeekAndRead(SafeOpticalDriveHandle deviceHandle, ulong logicalBlockAddress, Int32 numberOfSectors, Stream stream)
        {
            if (Sector_Seek(deviceHandle, logicalBlockAddress))
            {
                return Sectors_Read(deviceHandle, numberOfSectors, stream);
            }
            return 0;
        }

        /// <summary>
        /// Gets a list of CD/DVD/Blu-ray drives installed in the system.
        /// </summary>
        /// <returns>A list of DriveInfo objects.</returns>
        public static List<DriveInfo> GetOpticalDrives()
        {
            // Filters on DriveType.CDRom and sorts by root name such as "D:\".
            return DriveInfo.GetDrives().Where(info => info.DriveType == DriveType.CDRom).OrderBy(info => info.Name).ToList();
        }

        /// <summary>
        /// Gets a list of CD/DVD/Blu-ray drives installed in the system, but excludes virtual drives like DAEMON Tools.
        /// </summary>
        /// <returns>A list of DriveInfo objects.</returns>
        public static List<DriveInfo> GetRealOpticalDrives()
        {
            List<DriveInfo> allDrives = new List<DriveInfo>();

            // Uses the same filter and order as GetOpticalDrives.
            var fullList = DriveInfo.GetDrives().Where(info => info.DriveType == DriveType.CDRom).OrderBy(info => info.Name);
            foreach (DriveInfo drive in fullList)
            {
                // Here the full root name such as "D:\" is passed, not just the letter.
                string devicePath = DeviceUtilities.GetCDROMDevicePathFromDriveLetter(drive.Name);

                // A device path containing either substring, in any case, is skipped.
                // GetVirtualOpticalDrives keeps exactly these, so over the same drives each drive
                // lands in one list only.
                if (devicePath.IndexOf("DTSOFTBUS", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }
                if (devicePath.IndexOf("CLONEDRIVE", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }
                allDrives.Add(drive);
            }

            return allDrives;
        }

        /// <summary>
        /// Gets a list of CD/DVD/Blu-ray drives installed in the system, but only returns virtual drives like DAEMON Tools.
        /// </summary>
        /// <returns>A list of DriveInfo objects.</returns>
        public static List<DriveInfo> GetVirtualOpticalDrives()
        {
            List<DriveInfo> allDrives = new List<DriveInfo>();

            var fullList = DriveInfo.GetDrives().Where(info => info.DriveType == DriveType.CDRom).OrderBy(info => info.Name);
            foreach (DriveInfo drive in fullList)
            {
                string devicePath = DeviceUtilities.GetCDROMDevicePathFromDriveLetter(drive.Name);

                // Both tests run, and a path matching both still adds the drive once.
                bool found = false;
                if (devicePath.IndexOf("DTSOFTBUS", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found = true;
                }
                if (devicePath.IndexOf("CLONEDRIVE", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found = true;
                }

                if (found)
                {
                    allDrives.Add(drive);
                }
            }

            return allDrives;
        }

        /// <summary>
        /// Copies sectors first through last into a new image file and logs the start time and
        /// elapsed time to the console. Throws if the file cannot be created, the drive cannot be
        /// opened, or a read fails.
        /// </summary>
        public static void CopyDiscToImage(string driveLetter, string fqFilename)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine("Starting " + start.ToString("HH:mm:ss"));

            // FileMode.Create truncates an existing file. The file is opened before the drive, so
            // a failure to open the drive leaves an empty file behind.
            using (FileStream fs = new FileStream(fqFilename, FileMode.Create, FileAccess.Write))
            {
                // Opens through the lowLevel path with read access, the handle the sector seek and
                // read methods expect.
                using (SafeOpticalDriveHandle handle = Open(driveLetter, true, true))
                {
                    Int64 first = 0, last = 0;
                    GetSectorRange(handle, out first, out last);

                    Int64 current = first;
                    // last is inclusive, so a range of 0..99 covers 100 sectors.
                    while (current <= last)
                    {
                        // Reads at most 64 sectors (131072 bytes) per call; with 100 sectors left,
                        // the calls take 64 and then 36.
                        Int32 l = Math.Min((Int32)(last - current + 1), 64);
                        Int32 nbRead = Sectors_SeekAndRead(handle, (UInt64)current, l, fs);
                        // Advances by the whole sectors the read reported writing.
                        current += nbRead;
                    }
                }
            }

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine("Finished " + elapsed.ToString());
        }
    }
}
