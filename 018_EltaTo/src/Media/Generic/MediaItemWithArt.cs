/*
 * Adds a trimmed art hash string to MediaItem, returns the subclass type from DeepClone, and
 * appends the hash to the description text.
 */
#region Using Directives

using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

using Alvotor.Utilities.Cloning;
using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    [DataContract(Name = "MediaItemWithArt", Namespace = "http://www.mediavendor.example/ams/2012")]
    public class MediaItemWithArt : MediaItem, IDeepCloneable<MediaItemWithArt>
    {
        #region Data members

        private string _artmd5 = "";

        #endregion


        #region Public Properties

        [DataMember]
        public string ArtMD5
        {
            get { return _artmd5; }
            set
            {
                // Unlike the name setters elsewhere, a null value is stored as null rather than an
                // empty string.
                if (value == null)
                {
                    _artmd5 = null;
                }
                else
                {
                    _artmd5 = value.Trim();
                }
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Hides the base DeepClone so the result is typed as MediaItemWithArt. The memberwise copy
        /// covers base fields and ArtMD5 alike.
        /// </summary>
        public new MediaItemWithArt DeepClone()
        {
            return (MediaItemWithArt)this.MemberwiseClone();
        }

        /// <summary>
        /// Extends the base summary with " A:" and the hash; a null hash adds nothing after the
        /// marker.
        /// </summary>
        public override string ToDescriptionString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToDescriptionString());
            sb.Append(" A:");
            sb.Append(this.ArtMD5);

            return sb.ToString();
        }

        #endregion
    }
}
