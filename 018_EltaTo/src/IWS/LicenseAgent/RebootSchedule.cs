/*
 * Holds the settings of a reboot schedule as plain properties, serialized both as a data contract
 * and by the robust configuration serializer; it performs no scheduling and no validation itself.
 */
using System;
using System.Runtime.Serialization;

using Alvotor.Utilities.ConfigurationSerializer;

namespace EltaTo.IWS.LicenseAgent {
    [DataContract(Name = "RebootSchedule", Namespace = "http://www.alvotor.com/ams/2012")]
    [RobustConfigurationContract(Name = "RebootSchedule", Namespace = "http://www.alvotor.com/ams/2012")]
    public class RebootSchedule {
        [DataMember]
        [RobustConfigurationMember]
        public bool Enabled {
            get { return _enabled; }
            set { _enabled = value; }
        }

        [DataMember]
        [RobustConfigurationMember]
        public bool Daily {
            get { return _daily; }
            set { _daily = value; }
        }

        [DataMember]
        [RobustConfigurationMember]
        public DayOfWeek DayOfWeek {
            get { return _dayOfWeek; }
            set { _dayOfWeek = value; }
        }

        /// <summary>
        /// Hour and Minute accept any int; nothing here keeps them within 0–23 or 0–59.
        /// </summary>
        [DataMember]
        [RobustConfigurationMember]
        public int Hour {
            get { return _hour; }
            set { _hour = value; }
        }

        [DataMember]
        [RobustConfigurationMember]
        public int Minute {
            get { return _minute; }
            set { _minute = value; }
        }

        [DataMember]
        [RobustConfigurationMember]
        public int MinuteDelta {
            get { return _minuteDelta; }
            set { _minuteDelta = value; }
        }

        [DataMember]
        [RobustConfigurationMember]
        public bool DelayIfBusy {
            get { return _delayIfBusy; }
            set { _delayIfBusy = value; }
        }

        /// <summary>
        /// Defaults give an enabled daily schedule at 03:00 with a MinuteDelta of 30 and
        /// DelayIfBusy set.
        /// </summary>
        bool _enabled = true;
        bool _daily = true;
        /// <summary>
        /// Left uninitialised, so it holds DayOfWeek.Sunday, the enum's zero value.
        /// </summary>
        DayOfWeek _dayOfWeek;
        int _hour = 3;
        int _minute = 0;
        int _minuteDelta = 30;
        bool _delayIfBusy = true;
    }
}
