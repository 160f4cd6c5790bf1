/*
 * Holds video bookmark records that can be serialized as data contracts: a shared base class for
 * the position data, a user bookmark with its own ID, time and text, a resume point tied to a
 * medium and a player, and an ordered set of bookmarks. Each record is checked by a virtual
 * IsValid chain, where every subclass runs the base rules first and then its own. VBookmarkSet
 * accepts bookmarks only after a Start bookmark is set, rejects any that fail IsValid, and
 * re-sorts its list with VBookmarkComparer after each Add or Remove, so the list stays ordered by
 * title number and then position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EltaTo.Media.Video.Bookmarks
{
    #region VBookmark
    [DataContract (Name = "VBookmark", Namespace = "http://www.alvotor.com/ams/2012")]
    public class VBookmark : VBookmarkData
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, so the empty-ID check in IsValid fails only when ID
        /// has been set to Guid.Empty on purpose.
        /// </summary>
        private Guid _guid = Guid.NewGuid ();
        private TimeSpan _location = TimeSpan.Zero;
        private String _description = "";

        #region Properties
        [DataMember]
        public Guid ID
        {
            get { return _guid; }
            set { _guid = value; }
        }
        [DataMember]
        public TimeSpan Location
        {
            get { return _location; }
            set { _location = value; }
        }
        [DataMember]
        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }
        #endregion

        #region Constructors
        public VBookmark ()
        {
        }
        #endregion

        /// <summary>
        /// The base type-specific rules come first; then a bookmark also needs a non-empty ID and a
        /// Location of zero or more.
        /// </summary>
        public override bool IsValid ()
        {
            if (!base.IsValid ())
            {
                return false;
            }

            if (ID.Equals (Guid.Empty))
            {
                return false;
            }

            if (Location < TimeSpan.Zero)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Title here is the inherited integer title number. Example: Title 3, Location 00:12:30
        /// and Description "Intro" give "3-00:12:30  Intro", with two spaces before the text.
        /// </summary>
        public override string ToString ()
        {
            StringBuilder sb = new StringBuilder ();

            sb.Append (Title);
            sb.Append ("-");
            sb.Append (Location);
            if( String.IsNullOrEmpty (Description) == false )
            {
                sb.Append ("  ");
                sb.Append (Description);
            }
            return sb.ToString ();
        }
    }

    public class VBookmarkComparer : IComparer<VBookmark>
    {
        public int Compare (VBookmark x, VBookmark y)
        {
            // A null on either side compares equal to anything, so a null entry keeps no fixed
            // place when the list is sorted.
            if (x == null) return 0;
            if (y == null) return 0;

            // Orders by title number first and uses Position only to break ties. Example: (2, 500)
            // sorts before (3, 10), and (3, 10) sorts before (3, 40).
            if (x.Title < y.Title)
            {
                return -1;
            }
            else if (x.Title > y.Title)
            {
                return 1;
            }

            if (x.Position < y.Position)
            {
                return -1;
            }
            else if (x.Position > y.Position)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
    #endregion


    #region VBookmarkData
    [DataContract (Name = "VBookmarkData", Namespace = "http://www.alvotor.com/ams/2012")]
    public class VBookmarkData
    {
        /// <summary>
        /// No initializer is set, so a new instance carries the enum's default value until Type is
        /// assigned.
        /// </summary>
        private VBookmarkType _type;
        private int _title = 0;
        private long _position = 0;
        private int _audio = 0;
        private int _subpic = 0;
        private String _msDvdBookmark = "";


        #region Properties
        [DataMember]
        public VBookmarkType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        [DataMember]
        public int Title
        {
            get { return _title; }
            set { _title = value; }
        }
        [DataMember]
        public long Position
        {
            get { return _position; }
            set { _position = value; }
        }
        [DataMember]
        public int Audio
        {
            get { return _audio; }
            set { _audio = value; }
        }
        [DataMember]
        public int Subpic
        {
            get { return _subpic; }
            set { _subpic = value; }
        }
        [DataMember]
        public String MSDvdBookmark
        {
            get { return _msDvdBookmark; }
            set
            {
                // A null value is stored as "" and any other value is trimmed, so IsValid's
                // IsNullOrEmpty check also rejects text made only of whitespace.
                if (value == null) _msDvdBookmark = "";
                else _msDvdBookmark = value.Trim ();
            }
        }
        #endregion

        #region Constructors
        public VBookmarkData ()
        {
        }
        /// <summary>
        /// Copies every data field from the source; a null source leaves all the defaults.
        /// MSDvdBookmark goes through its setter, so it is trimmed again.
        /// </summary>
        public VBookmarkData (VBookmarkData bookmark)
        {
            if (bookmark != null)
            {
                Type = bookmark.Type;
                Title = bookmark.Title;
                Position = bookmark.Position;
                Audio = bookmark.Audio;
                Subpic = bookmark.Subpic;
                MSDvdBookmark = bookmark.MSDvdBookmark;
            }
        }
        #endregion

        /// <summary>
        /// The rules depend on Type. File and BdPlayList need a Position above zero. DvdGeneric
        /// needs a Title above zero and a Position of zero or more. Both MS DVD kinds need a
        /// non-empty MSDvdBookmark string.
        /// </summary>
        public virtual bool IsValid ()
        {
            switch (Type)
            {
                case VBookmarkType.File:
                    if (Position <= 0)
                    {
                        return false;
                    }
                    break;

                case VBookmarkType.DvdGeneric:
                    if (Title <= 0)
                    {
                        return false;
                    }
                    if (Position < 0)
                    {
                        return false;
                    }
                    break;

                case VBookmarkType.MsDvd:
                case VBookmarkType.MsDvdPortable:
                    if (String.IsNullOrEmpty (MSDvdBookmark))
                    {
                        return false;
                    }
                    break;

                case VBookmarkType.BdPlayList:
                    if (Position <= 0)
                    {
                        return false;
                    }
                    break;

                // Any type value not listed above makes the bookmark invalid.
                default:
                    return false;
            }

            return true;
        }
    }
    #endregion


    #region VBookmarkSet
    [DataContract (Name = "VBookmarkSet", Namespace = "http://www.alvotor.com/ams/2012")]
    public class VBookmarkSet
    {
        /// <summary>
        /// While this is null the set accepts no bookmarks, and setting it to null clears the list.
        /// </summary>
        VBookmark _start;
        List<VBookmark> _list = new List<VBookmark> ();


        #region Properties
        [DataMember]
        public VBookmark Start
        {
            get { return _start; }
            // Replacing Start with a non-null value keeps the current list. Only null clears it.
            set
            {
                lock (_list)
                {
                    _start = value;
                }

                if (_start == null)
                {
                    lock (_list)
                    {
                        _list.Clear ();
                    }
                }
            }
        }
        [DataMember]
        public List<VBookmark> List
        {
            get { return _list; }
            private set { _list = value; }
        }
        #endregion


        #region Methods

        /// <summary>
        /// The method drops null bookmarks, invalid bookmarks and any bookmark added while Start is
        /// null, and it reports nothing in each case. Accepted bookmarks are appended and then the
        /// whole list is re-sorted.
        /// </summary>
        public void Add (VBookmark bookmark)
        {
            if (bookmark == null) return;
            if (bookmark.IsValid () == false) return;
            if (_start == null) return;

            lock (_list)
            {
                _list.Add (bookmark);
            }

            Rectify ();
        }
        public void Remove (Guid bookmarkId)
        {
            lock (_list)
            {
                // The loop runs backwards so that RemoveAt does not shift entries that are still
                // to be checked. Every entry with a matching ID is removed, not only the first.
                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    if (_list[i].ID.Equals (bookmarkId))
                    {
                        _list.RemoveAt (i);
                    }
                }
            }

            Rectify ();
        }
        /// <summary>
        /// Sorts in place with VBookmarkComparer, which gives title-number then position order.
        /// </summary>
        public void Rectify ()
        {
            lock (_list)
            {
                _list.Sort (new VBookmarkComparer ());
            }
        }
        /// <summary>
        /// Empties the list but leaves Start as it is, so later Add calls still succeed.
        /// </summary>
        public void ClearList ()
        {
            lock (_list)
            {
                _list.Clear ();
            }
        }
        #endregion
    }
    #endregion


    #region VBookmarkResume
    [DataContract (Name = "VBookmarkResume", Namespace = "http://www.alvotor.com/ams/2012")]
    public class VBookmarkResume : VBookmarkData
    {
        private Guid _mediumGuid = Guid.Empty;
        private String _playerSwSerialNo = "";
        private String _playerNiceName = "";


        #region Properties
        [DataMember]
        public Guid MediumGuid
        {
            get { return _mediumGuid; }
            set { _mediumGuid = value; }
        }
        [DataMember]
        public String PlayerSwSerialNo
        {
            get { return _playerSwSerialNo; }
            set
            {
                // The serial number is trimmed and upper-cased, so " ab12 " is stored as "AB12".
                if (value == null) _playerSwSerialNo = "";
                else _playerSwSerialNo = value.Trim ().ToUpper ();
            }
        }
        [DataMember]
        public String PlayerNiceName
        {
            get { return _playerNiceName; }
            set
            {
                if (value == null) _playerNiceName = "";
                else _playerNiceName = value.Trim ();
            }
        }
        #endregion

        #region Constructors
        public VBookmarkResume ()
        {
        }
        public VBookmarkResume (VBookmarkData bookmark)
            : base (bookmark)
        {
        }
        #endregion

        /// <summary>
        /// Adds two rules to the type-specific base checks: a resume point needs a non-empty
        /// MediumGuid and a player serial number.
        /// </summary>
        public override bool IsValid ()
        {
            if (base.IsValid () == false)
            {
                return false;
            }

            if (MediumGuid.Equals (Guid.Empty))
            {
                return false;
            }

            if (String.IsNullOrEmpty (PlayerSwSerialNo))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prefers the player name with the serial number in brackets, such as "Living Room
        /// (AB12)". It falls back to the serial number alone, and then to the inherited ToString
        /// when both are empty.
        /// </summary>
        public override string ToString ()
        {
            StringBuilder sb = new StringBuilder ();
            if (String.IsNullOrEmpty (PlayerNiceName) == false)
            {
                sb.Append (PlayerNiceName);
                if (String.IsNullOrEmpty (PlayerSwSerialNo) == false)
                {
                    sb.Append (" (");
                    sb.Append (PlayerSwSerialNo);
                    sb.Append (")");
                }
            }
            else if (String.IsNullOrEmpty (PlayerSwSerialNo) == false)
            {
                sb.Append (PlayerSwSerialNo);
            }
            else
            {
                sb.Append (base.ToString ());
            }
            return sb.ToString ();
        }
    }
    #endregion
}
