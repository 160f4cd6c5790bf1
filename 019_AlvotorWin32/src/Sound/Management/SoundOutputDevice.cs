using System;

namespace Alvotor.Win32.Sound.Management
{
    /// <summary>
    /// One playback device row of the Control Panel Sound applet.
    /// </summary>
    public class SoundOutputDevice
    {
        private readonly int _id;
        private readonly String _name;
        private readonly String _periheral;
        private readonly String _description;

        /// <param name="id">Row index in the applet's list.</param>
        /// <param name="name">First column, e.g. "Speakers".</param>
        /// <param name="periheral">Second column, e.g. "High Definition Audio Device".</param>
        /// <param name="description">Third column, the status, e.g. "Default Device" or "Ready".</param>
        public SoundOutputDevice(int id, String name, String periheral, String description)
        {
            _id = id;
            _name = name ?? String.Empty;
            _periheral = periheral ?? String.Empty;
            _description = description ?? String.Empty;
        }

        public int ID { get { return _id; } }
        public String Name { get { return _name; } }
        public String Periheral { get { return _periheral; } }
        public String Description { get { return _description; } }

        /// <summary>
        /// The applet marks the default playback device in its status column.
        /// </summary>
        public bool IsDefault
        {
            get { return _description.IndexOf("Default Device", StringComparison.OrdinalIgnoreCase) >= 0; }
        }

        public override String ToString()
        {
            return _name + " (" + _periheral + ")";
        }
    }
}
