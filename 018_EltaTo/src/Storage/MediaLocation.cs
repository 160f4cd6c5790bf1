using System;
using System.IO;
using System.Runtime.Serialization;

namespace EltaTo.Storage
{
    /// <summary>
    /// Where one medium lies in a storage location. A medium is a data file ("Name.iso") or a
    /// container folder ("Name.amsvideo"), with its metadata ("Name.xml") and cover art zip
    /// ("Name.amsart") beside a data file or inside a container folder. Temp files used while a
    /// file is replaced or deleted carry a "~" before the extension ("Name.~xml").
    /// </summary>
    [DataContract(Name = "MediaLocation", Namespace = "http://www.alvotor.com/ams/2012")]
    public class MediaLocation
    {
        [DataMember] private StorageLocation _storageLocation;
        [DataMember] private string _relativePath = "";
        [DataMember] private string _fileName = "";
        [DataMember] private string _extension = "";

        /// <summary>
        /// The medium at fullName (a data file or a container folder) inside the storage location;
        /// throws if fullName is outside it.
        /// </summary>
        public MediaLocation(StorageLocation storageLocation, string fullName)
        {
            if (storageLocation == null) throw new ArgumentNullException("storageLocation");
            if (String.IsNullOrEmpty(fullName)) throw new ArgumentNullException("fullName");

            string root = storageLocation.Directory().FullName;
            string full = Path.GetFullPath(fullName).TrimEnd(Path.DirectorySeparatorChar);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(fullName + " is not inside " + storageLocation.LocationURL);

            string relative = full.Substring(root.Length);
            int slash = relative.LastIndexOf(Path.DirectorySeparatorChar);
            _relativePath = slash < 0 ? "" : relative.Substring(0, slash + 1);
            string name = slash < 0 ? relative : relative.Substring(slash + 1);
            int dot = name.LastIndexOf('.');
            _fileName = dot < 0 ? name : name.Substring(0, dot);
            _extension = dot < 0 ? "" : name.Substring(dot + 1).ToLowerInvariant();
            _storageLocation = storageLocation.DeepClone();
        }

        public StorageLocation StorageLocation { get { return _storageLocation; } }
        /// <summary>The folder of the medium below the location, "" or ending with a separator.</summary>
        public string RelativePath { get { return _relativePath; } }
        /// <summary>The name without extension.</summary>
        public string FileName { get { return _fileName; } }
        /// <summary>The extension, lower case without dot.</summary>
        public string Extension { get { return _extension; } }
        public MediaKind Kind { get { return FileExtensions.Kind(_extension); } }
        public bool IsContainer { get { return FileExtensions.IsContainer(_extension); } }

        /// <summary>The folder holding the metadata and art: the container, or the data file's folder.</summary>
        public DirectoryInfo BaseFileDirectory()
        {
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(_storageLocation.Directory().FullName, _relativePath));
            return IsContainer ? new DirectoryInfo(Path.Combine(folder.FullName, _fileName + "." + _extension)) : folder;
        }

        private FileInfo BaseFile(string extension)
        {
            return new FileInfo(Path.Combine(BaseFileDirectory().FullName, _fileName + "." + extension));
        }

        /// <summary>The data file; null for a container folder.</summary>
        public FileInfo DataFile() { return IsContainer ? null : BaseFile(_extension); }
        public FileInfo MetadataFile() { return BaseFile(FileExtensions.AKEMI_MEDIA_METADATA); }
        public FileInfo ArtFile() { return BaseFile(FileExtensions.AKEMI_MEDIA_COVERART); }
        // Temp files start with "$$": the storage cleaner removes what a failed delete leaves.
        private FileInfo TempFile(string extension)
        {
            return new FileInfo(Path.Combine(BaseFileDirectory().FullName, "$$" + _fileName + "." + extension));
        }

        public FileInfo DataTempFile() { return IsContainer ? null : TempFile(_extension); }
        public FileInfo MetadataTempFile() { return TempFile(FileExtensions.AKEMI_MEDIA_METADATA); }
        public FileInfo ArtTempFile() { return TempFile(FileExtensions.AKEMI_MEDIA_COVERART); }

        public override string ToString()
        {
            return _storageLocation.LocationURL + _relativePath + _fileName + "." + _extension;
        }
    }
}
