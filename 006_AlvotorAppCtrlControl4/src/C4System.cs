using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Alvotor.AppCtrl.Control4.Tools;
using Alvotor.Logging;

namespace Alvotor.AppCtrl.Control4
{
    /// <summary>
    /// The controllers known to the system, one C4Controller per device ID. Requests name the
    /// controller's address; a controller that moves gets a new C4Controller (and an empty cache).
    /// </summary>
    public class C4System
    {
        #region Public Delegates

        public delegate void ArtRequiredDelegate(Object sender, String md5, Int32 height, Int32 width, out Stream art, ref Boolean ownsStream);

        #endregion

        #region Private Fields

        private Dictionary<Int32, C4Controller> _controllers = new Dictionary<Int32, C4Controller>();
        private LogMessageSource _logSource = new LogMessageSource("Alvotor", "Control4 System");
        private LogLevel _logFilter = LogLevel.NOTICE;
        private ArtRequiredDelegate _onArtRequired = null;
        private Object _eventLocker = new Object();

        #endregion

        #region Public Properties

        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set
            {
                _logFilter = value;
                lock (_controllers)
                {
                    foreach (C4Controller controller in _controllers.Values) controller.LogFilter = value;
                }
            }
        }

        #endregion

        #region Public Methods

        public void RefreshNavigators(IPAddress ipAddress, Int32 tcpPort)
        {
            if (ipAddress == null) throw new ArgumentNullException("ipAddress");
            if (tcpPort <= 0) tcpPort = Tools.Tools.TCP_PORT;

            Thread thread = new Thread(() =>
            {
                try
                {
                    if (!IOTool.V170_RefreshNavigators(ipAddress.ToString(), tcpPort, 10 * 1000, 10 * 1000))
                        Log("Failed to refresh navigators @ " + ipAddress + ":" + tcpPort, LogLevel.NOTICE);
                }
                catch (Exception ex)
                {
                    Log("Failed to refresh navigators @ " + ipAddress + ":" + tcpPort + ": " + ex.Message, LogLevel.ERROR);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Clear(Int32 deviceID, IPAddress ipAddress, Int32 tcpPort)
        {
            GetController(deviceID, ipAddress, tcpPort).ClearAll();
        }

        public void Refresh(Int32 deviceID, IPAddress ipAddress, Int32 tcpPort, List<C4Video> videos,
            Boolean includeArt, Int32 artHeight, Int32 artWidth, Boolean clearAll, Boolean noInterrupt)
        {
            GetController(deviceID, ipAddress, tcpPort).Refresh(videos, includeArt, artHeight, artWidth, clearAll, noInterrupt);
        }

        #endregion

        #region Private Methods

        private C4Controller GetController(Int32 deviceID, IPAddress ipAddress, Int32 tcpPort)
        {
            if (ipAddress == null) throw new ArgumentNullException("ipAddress");
            if (tcpPort <= 0) tcpPort = Tools.Tools.TCP_PORT;

            lock (_controllers)
            {
                C4Controller controller;
                if (_controllers.TryGetValue(deviceID, out controller) &&
                    controller.IPAddress.Equals(ipAddress) && controller.TCPPort == tcpPort)
                {
                    return controller;
                }

                if (controller != null) controller.OnArtRequired -= Controller_OnArtRequired;
                controller = new C4Controller(deviceID, ipAddress, tcpPort);
                controller.LogFilter = _logFilter;
                controller.OnArtRequired += Controller_OnArtRequired;
                _controllers[deviceID] = controller;
                return controller;
            }
        }

        /// <summary>
        /// Hands the controller's request to OnArtRequired and returns the stream as base64.
        /// </summary>
        private void Controller_OnArtRequired(Object sender, String md5, Int32 height, Int32 width, out String base64EncodedJpeg)
        {
            base64EncodedJpeg = "";

            ArtRequiredDelegate call;
            lock (_eventLocker) { call = _onArtRequired; }
            if (call == null || String.IsNullOrEmpty(md5)) return;

            Stream art = null;
            Boolean ownsStream = false;
            call(this, md5, height, width, out art, ref ownsStream);
            if (art == null) return;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    art.CopyTo(ms);
                    base64EncodedJpeg = Convert.ToBase64String(ms.ToArray());
                }
            }
            finally
            {
                if (ownsStream) art.Dispose();
            }
        }

        private void Log(String message, LogLevel level = LogLevel.DEFAULT)
        {
            if (level < _logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion

        #region Public Events

        public event ArtRequiredDelegate OnArtRequired
        {
            add { lock (_eventLocker) { _onArtRequired += value; } }
            remove { lock (_eventLocker) { _onArtRequired -= value; } }
        }

        #endregion
    }
}
