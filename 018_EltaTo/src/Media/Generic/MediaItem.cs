/*
 * A serialisable base record that holds an identity, three timestamps and a visibility flag, and
 * can raise PropertyChanged. The event's subscriber list is guarded by a lock object.
 * Notifications copy the handler under that lock and invoke it outside the lock.
 * ToDescriptionString writes a one-line summary that subclasses extend, and DeepClone returns a
 * memberwise copy.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

using Alvotor.Utilities.Cloning;
using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    [DataContract(Name = "MediaItem", Namespace = "http://www.mediavendor.example/ams/2012")]
    public class MediaItem : IDeepCloneable<MediaItem>, INotifyPropertyChanged
    {
        #region Data members

        private Guid _guid = Guid.Empty;
        /// <summary>
        /// Created, Edited and Expires all start at DateTime.MinValue, which marks them as unset.
        /// </summary>
        private DateTime _created = DateTime.MinValue;
        private DateTime _edited = DateTime.MinValue;
        private DateTime _expires = DateTime.MinValue;
        private bool _visible = true;

        /// <summary>
        /// Holds the combined handler delegate for PropertyChanged. Reads and writes happen under
        /// EventLocker.
        /// </summary>
        protected PropertyChangedEventHandler _onPropertyChanged;
        private object _eventLocker = new object();        

        #endregion


        #region Public Properties

        [DataMember]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        
        [DataMember]
        public DateTime Created
        {
            get { return _created; }
            set { _created = value; }
        }

        [DataMember]
        public DateTime Edited
        {
            get { return _edited; }
            set { _edited = value; }
        }

        [DataMember]
        public DateTime Expires
        {
            get { return _expires; }
            set { _expires = value; }
        }

        [DataMember]
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }
        
        #endregion


        #region Protected Methods, Properties, Events

        /// <summary>
        /// Objects built by DataContractSerializer skip field initializers, which would leave
        /// _eventLocker null. This getter creates the lock object on first use in that case.
        /// </summary>
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                {
                    _eventLocker = new object();
                }
                return _eventLocker;
            }
        }

        /// <summary>
        /// Subscription changes are serialised through the same lock that NotifyOnPropertyChanged
        /// uses to read the handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                lock (EventLocker)
                {
                    _onPropertyChanged += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    // Removing a null handler clears every subscriber at once.
                    if (value == null)
                    {
                        _onPropertyChanged = null;
                    }
                    else
                    {
                        _onPropertyChanged -= value;
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty property name raises nothing.
        /// </summary>
        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            // The delegate is copied inside the lock and invoked after the lock is released.
            // Handlers therefore run without holding it, and a concurrent unsubscribe cannot null
            // the delegate between the check and the call.
            PropertyChangedEventHandler onPropertyChangedLocal;
            lock (EventLocker)
            {
                onPropertyChangedLocal = _onPropertyChanged;
            }

            if (onPropertyChangedLocal != null)
                onPropertyChangedLocal(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Public entry point that lets outside code raise the notification for a named property.
        /// </summary>
        public void TriggerPropertyChanged(string propertyName)
        {
            NotifyOnPropertyChanged(propertyName);
        }

        #endregion


        #region Public Methods

        public override string ToString()
        {
            return Guid.ToString();
        }

        /// <summary>
        /// Produces the Guid followed by " C:", " E:" and " X:" with each timestamp. In the format,
        /// "hh" is a 12-hour hour with no AM/PM marker, and "/" is replaced by the current
        /// culture's date separator.
        /// </summary>
        public virtual string ToDescriptionString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ToString());
            sb.Append(" C:");
            sb.Append(Created.ToString("yyyy/MM/dd hh:mm:ss.fff"));
            sb.Append(" E:");
            sb.Append(Edited.ToString("yyyy/MM/dd hh:mm:ss.fff"));
            sb.Append(" X:");
            sb.Append(Expires.ToString("yyyy/MM/dd hh:mm:ss.fff"));
            sb.Append(" V:");

            if (Visible)
            {
                sb.Append("  V:True");
            }
            else
            {
                sb.Append("  V:False");
            }

            return sb.ToString();
        }

        /// <summary>
        /// MemberwiseClone copies every field one for one, so the clone shares this object's
        /// handler delegate and lock object.
        /// </summary>
        public MediaItem DeepClone()
        {
            return (MediaItem)MemberwiseClone();
        }

        #endregion
    }
}
