using System.Runtime.Serialization;

using Alvotor.Utilities.ConfigurationSerializer;
using Alvotor.Logging;

namespace EltaTo.Config {
	/// <summary>
	/// Base class for AMS configurations.
	/// </summary>
	[DataContract(Name = "ConfigurationBase", Namespace="http://www.alvotor.example/ams/2012")]
	[RobustConfigurationContract(Name = "ConfigurationBase", Namespace="http://www.alvotor.example/ams/2012")]
	public class ConfigurationBase : System.ComponentModel.INotifyPropertyChanged {
		#region Private data

		private System.ComponentModel.PropertyChangedEventHandler _onPropertyChanged;

		#endregion

		#region Properties

		private LogLevel _logFilter = LogLevel.Info;
		/// <summary>
		/// Gets and sets log filter.
		/// </summary>
		[DataMember]
		[RobustConfigurationMember(HelpText = "Valid: Info, Warning, Error or Critical")]
		public LogLevel LogFilter {
			get { return _logFilter; }
			set {
				_logFilter = value;
				NotifyOnPropertyChanged("LogFilter");
			}
		}

		/// <summary>
		/// This defaults to Debug, which is lower than the values listed in the help text.
		/// </summary>
		private LogLevel _snebsLogFilter = LogLevel.Debug;
		/// <summary>
		/// Gets and sets SNEBS log filter.
		/// </summary>
		[DataMember]
		[RobustConfigurationMember(HelpText = "Valid: Info, Warning, Error or Critical")]
		public LogLevel SnebsLogFilter {
			get { return _snebsLogFilter; }
			set {
				_snebsLogFilter = value;
				NotifyOnPropertyChanged("SnebsLogFilter");
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
			add {
				// Subscription changes are locked so that concurrent add and remove do not lose
				// handlers.
				lock (EventLocker) {
					_onPropertyChanged += value;
				}
			}
			remove {
				lock (EventLocker) {
					// Removing null clears every subscriber.
					if (value == null) {
						_onPropertyChanged = null;
					} else {
						_onPropertyChanged -= value;
					}
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Used to notify that a property has changed.
		/// </summary>
		/// <param name="propertyName">Name of the property that has changed.</param>
		protected virtual void NotifyOnPropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler onPropertyChanged;

			// The delegate is copied under the lock and invoked outside it, so a handler can
			// subscribe or unsubscribe without deadlocking.
			lock (EventLocker) {
				onPropertyChanged = _onPropertyChanged;
			}

			if (onPropertyChanged != null) {
				onPropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// The getter's lazy creation covers the case where deserialization skips field
		/// initializers and this field stays null.
		/// </summary>
		private object _eventLocker = new object();

		/// <summary>
		/// Gets an object to be used as a locker for events.
		/// </summary>
		protected object EventLocker { 
			get {
				if (_eventLocker == null) {
					_eventLocker = new object();
				}
				return _eventLocker;
			}
		}

		#endregion
	}
}
