using System;
using System.Text;

namespace Alvotor.Bluray.Elements {
    /// <summary>
    /// Combine a <see cref="StreamEntry"/> and <see cref="StreamAttributes"/> together.
    /// </summary>
    public class StreamEntryAndAttributes {
        /// <summary>
        /// Gets the <see cref="StreamEntry"/> component.
        /// </summary>
        public StreamEntry Entry {
            get {
                return _entry;
            }
            private set {
                _entry = value;
            }
        }
        private StreamEntry _entry;

        /// <summary>
        /// Gets the <see cref="StreamAttributes"/> component.
        /// </summary>
        public StreamAttributes Attributes {
            get {
                return _attributes;
            }
            private set {
                _attributes = value;
            }
        }
        private StreamAttributes _attributes;

        /// <summary>
        /// Initialises a new instance of the <see cref="StreamEntryAndAttributes"/> class.
        /// </summary>
        /// <param name="entry">The <see cref="StreamEntry"/> component.</param>
        /// <param name="attributes">The <see cref="StreamAttributes"/> component.</param>
        public StreamEntryAndAttributes(StreamEntry entry, StreamAttributes attributes) {
            // Both components are stored as given without null checks, so ToString may print only
            // the separator.
            Entry = entry;
            Attributes = attributes;
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string description of this instance.</returns>
        public override String ToString() {
            StringBuilder result = new StringBuilder();
            // Attributes are printed before the entry; a null component appends nothing because
            // StringBuilder.Append(object) ignores null.
            result.Append(Attributes);
            result.Append(" - ");
            result.Append(Entry);
            return result.ToString();
        }
    }
}
