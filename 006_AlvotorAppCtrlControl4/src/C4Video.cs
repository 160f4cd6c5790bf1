using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvotor.AppCtrl.Control4
{
    /// <summary>
    /// One title of a controller's video library: the system's view (SystemGuid) plus the ID the
    /// controller gave it when it was added (Control4ID).
    /// </summary>
    public class C4Video
    {
        #region Public Properties

        public Int32 Control4ID { get; set; }
        public String SystemGuid { get; set; }
        public String Title { get; set; }
        public String ArtMD5 { get; set; }
        public String AspectRatio { get; set; }
        public String AudienceRating { get; set; }
        public String Description { get; set; }
        public String Director { get; set; }
        public String Genre { get; set; }
        public Int32 ReleaseYear { get; set; }
        public Int32 RunningTime { get; set; }

        private List<String> _cast = new List<String>();
        public List<String> Cast
        {
            get { return _cast; }
        }

        #endregion

        #region Public Methods

        public void AddCast(String name)
        {
            if (String.IsNullOrEmpty(name)) return;
            _cast.Add(name);
        }

        /// <summary>
        /// True when any field the controller shows differs; Control4ID is not compared.
        /// </summary>
        public Boolean IsDifferentFrom(C4Video other)
        {
            if (other == null) return true;
            return SystemGuid != other.SystemGuid || Title != other.Title || ArtMD5 != other.ArtMD5
                || AspectRatio != other.AspectRatio || AudienceRating != other.AudienceRating
                || Description != other.Description || Director != other.Director || Genre != other.Genre
                || ReleaseYear != other.ReleaseYear || RunningTime != other.RunningTime
                || !_cast.SequenceEqual(other._cast);
        }

        public C4Video DeepClone()
        {
            C4Video clone = (C4Video)MemberwiseClone();
            clone._cast = new List<String>(_cast);
            return clone;
        }

        #endregion
    }
}
