using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Sockets.Utilities
{
	/// <summary>
	/// Reads a seekable multipart stream part by part and raises events; the caller chooses per
	/// part whether the body goes to a Stream or is kept as text lines.
	/// </summary>
	public class MultiPartParser
	{
		#region Public .: Delegates :.

		/// <summary>
		/// A handler may set bodyStream to take the body as bytes and set disposeStream to have the
		/// parser dispose it afterwards.
		/// </summary>
		public delegate void PartHeaderDelegate(object sender, int partNumber, Dictionary<string, string> headers, ref Stream bodyStream, ref bool disposeStream);
		public delegate void PartBodyDelegate(object sender, int partNumber, Dictionary<string, string> headers, List<string> bodyAsString, Stream bodyAsStream);
		public delegate void FormFieldDelegate(object sender, string fieldName, string fieldValue);
		public delegate void FormFileAvailableDelegate(object sender, string fieldName, string fieldFilename, string contentType, ref Stream bodyStream, ref bool disposeStream);
		public delegate void FormFileDelegate(object sender, string fieldName, string fieldFilename, string contentType, Stream fileStream);

		#endregion


		#region Public .: Events :.

		/// <summary>
		/// Occurs when the headers for a new
		/// Multipart section have been detected.
		/// </summary>
		/// <remarked>
		/// The Multipart header can contain an optional 
		/// Content-Disposition header. If this header is 
		/// not null and includes a filename component, 
		/// the body of the message is treated as a file 
		/// and you must specify a Stream that is used to 
		/// write the body into.
		/// </remarked>
		public event PartHeaderDelegate OnPartHeader
		{
			add
			{
				lock (EventLocker)
				{
					_onPartHeader = (PartHeaderDelegate)Delegate.Combine(_onPartHeader, value);
				}
			}
			remove
			{
				lock (EventLocker)
				{
					// Removing null clears every subscriber, not just one.
					if (value == null)
						_onPartHeader = null;
					else
						_onPartHeader = (PartHeaderDelegate)Delegate.Remove(_onPartHeader, value);
				}
			}
		}


		/// <summary>
		/// Event is fired when a Multipart header and 
		/// body have been detected. This event
		/// returns both the header information as
		/// a dictionary of values and the body as a
		/// collection of strings with each string 
		/// item representing a line of the body.
		/// </summary>
		public event PartBodyDelegate OnPartBody
		{
			add
			{
				lock (EventLocker)
				{
					_onPartBody = (PartBodyDelegate)Delegate.Combine(_onPartBody, value);
				}
			}
			remove
			{
				lock (EventLocker)
				{
					if (value == null)
						_onPartBody = null;
					else
						_onPartBody = (PartBodyDelegate)Delegate.Remove(_onPartBody, value);
				}
			}
		}


		/// <summary>
		/// Event is fired when a Multipart header and 
		/// body have been detected, but only for form
		/// fields. Unlike <see cref="MultiPartParser.OnPartBody"/>
		/// this event returns the field name 
		/// and the field value.
		/// </summary>
		public event FormFieldDelegate OnFormField
		{
			add
			{
				lock (EventLocker)
				{
					_onFormField = (FormFieldDelegate)Delegate.Combine(_onFormField, value);
				}
			}
			remove
			{
				lock (EventLocker)
				{
					if (value == null)
						_onFormField = null;
					else
						_onFormField = (FormFieldDelegate)Delegate.Remove(_onFormField, value);
				}
			}
		}


		/// <summary>
		/// Event is fired when a Multipart header has been
		/// detected that indicates a new File is being 
		/// uploading to the server.
		/// </summary>
		public event FormFileAvailableDelegate OnFormFileAvailable
		{
			add
			{
				lock (EventLocker)
				{
					_onFormFileAvailable = (FormFileAvailableDelegate)Delegate.Combine(_onFormFileAvailable, value);
				}
			}
			remove
			{
				lock (EventLocker)
				{
					if (value == null)
						_onFormFileAvailable = null;
					else
						_onFormFileAvailable = (FormFileAvailableDelegate)Delegate.Remove(_onFormFileAvailable, value);
				}
			}
		}


		/// <summary>
		/// Event is fired when a Multipart header and 
		/// body have been detected, but only for Files.
		/// Unlike <see cref="MultiPartParser.OnPartBody"/>
		/// this event does not return any Header 
		/// information or a body. This event returns the
		/// field name and the field filename, while the
		/// body is written to a Stream.
		/// </summary>
		public event FormFileDelegate OnFormFile
		{
			add
			{
				lock (EventLocker)
				{
					_onFormFile = (FormFileDelegate)Delegate.Combine(_onFormFile, value);
				}
			}
			remove
			{
				lock (EventLocker)
				{
					if (value == null)
						_onFormFile = null;
					else
						_onFormFile = (FormFileDelegate)Delegate.Remove(_onFormFile, value);
				}
			}
		}

		#endregion


		#region Private .: Member variables :.

		private int _partNumber;
		private object _eventLocker = new object();

        #endregion


		#region Public .: Properties :.

		/// <summary>
		/// Returns the current Part number being parsed
		/// </summary>
		public int PartNumber
		{
			get { return _partNumber; }
			private set { _partNumber = value; }
		}

		#endregion


		#region Protected .: Properties :.

		protected object EventLocker
		{
			get
			{
				// Rebuilt lazily in case the field is null, so locking never fails on a null
				// object.
				if (_eventLocker == null)
					_eventLocker = new object();
				return _eventLocker;
			}
		}

		#endregion

		#region Protected .: Delegate Members :.

		protected PartHeaderDelegate _onPartHeader;
		protected PartBodyDelegate _onPartBody;
		protected FormFieldDelegate _onFormField;
		protected FormFileAvailableDelegate _onFormFileAvailable;
		protected FormFileDelegate _onFormFile;

		#endregion

		#region Protected .: Notify methods :.

		protected virtual void NotifyOnPartHeader(int partNumber, Dictionary<string, string> headers, ref Stream bodyStream, ref bool disposeStream)
		{
			// Each part starts with no body stream; only a handler assigning one switches the part
			// to stream mode.
			bodyStream = null;

			PartHeaderDelegate handler;

			lock (EventLocker)
			{
				// The delegate is copied under the lock and invoked outside it, so handlers can
				// subscribe or unsubscribe without deadlocking.
				handler = _onPartHeader;
			}

			if (handler != null) { handler.Invoke(this, partNumber, headers, ref bodyStream, ref disposeStream); }
		}
		protected virtual void NotifyOnPartBody(int partNumber, Dictionary<string, string> headers, List<string> bodyAsString, Stream bodyAsStream)
		{
			PartBodyDelegate handler;

			lock (EventLocker)
			{
				handler = _onPartBody;
			}

			if (handler != null) { handler(this, partNumber, headers, bodyAsString, bodyAsStream); }
		}
		protected virtual void NotifyOnFormField(string fieldName, string fieldValue)
		{
			FormFieldDelegate handler;

			lock (EventLocker)
			{
				handler = _onFormField;
			}

			if (handler != null) { handler(this, fieldName, fieldValue); }
		}
		protected virtual void NotifyOnFormFileAvailable(string fieldName, string fieldFilename, string contentType, ref Stream fileStream, ref bool disposeStream)
		{
			FormFileAvailableDelegate handler;

			lock (EventLocker)
			{
				handler = _onFormFileAvailable;
			}

			if (handler != null) { handler(this, fieldName, fieldFilename, contentType, ref fileStream, ref disposeStream); }
		}
		protected virtual void NotifyOnFormFile(string fieldName, string fieldFilename, string contentType, Stream fileStream)
		{
			FormFileDelegate handler;
			
			lock (EventLocker)
			{
				handler = _onFormFile;
			}
			
			if (handler != null) { handler(this, fieldName, fieldFilename, contentType, fileStream); }
		}

		#endregion


		#region Public .: Method :.

		/// <summary>
		/// Parses a Stream for MultiPart content.
		/// </summary>
		/// <param name="stream">The stream to parse.</param>
		/// <param name="boundary">The boundary as indicated in the Stream body.</param>
		public void Parse(Stream stream, string boundary)
		{
			if (stream == null) { throw new ArgumentNullException("stream"); }
			if (!stream.CanSeek) { throw new ArgumentException("Stream must be seekable"); }

			// A MemoryStream left at its end after being written is rewound; other streams must
			// already be at the first boundary.
			if (stream is MemoryStream && stream.Position == stream.Length)
				stream.Position = 0;

			if (string.IsNullOrEmpty(boundary)) { throw new ArgumentNullException("boundary"); }


			// Accepts a whole Content-Type header value and keeps only the text after "boundary=".
			if (boundary.StartsWith("multipart/form-data"))
			{
				var ai = boundary.IndexOf("boundary=");
				boundary = boundary.SafeSubstring(ai + 9, boundary.Length);
			}

			var crlf = "\r\n";
			var newPartBoundary = "--" + boundary;
			var endPartBoundary = "--" + boundary + "--";


			// We should be at the beginning of the request.
			var line = StreamReaderTool.ReadLine(stream);
			// The first line must be the opening boundary exactly, with no preamble.
			if (!line.Equals(newPartBoundary))
				throw new ArgumentException("Stream must begin with first Part .");

			// The loop runs until the stream is used up, not until the closing boundary, so
			// trailing data after it is parsed as another part.
			while (stream.Position < stream.Length)
			{
				// MultiPart header.
				var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				// Headers end at the first empty line; lines without a colon are ignored and a
				// repeated header name makes Add throw.
				do
				{
					line = StreamReaderTool.ReadLine(stream);
					if (!string.IsNullOrEmpty(line))
					{
						int sep = line.IndexOf(':');
						if (sep > -1)
						{
							var fieldName = line.Substring(0, sep).Trim();
							var fieldValue = line.SafeSubstring(sep + 1, line.Length).Trim();
							headers.Add(fieldName, fieldValue);
						}
					}
				} while (stream.Position < stream.Length && !string.IsNullOrEmpty(line));

				// MultiPart body.
				var bodyStrings = new List<string>();
				Stream bodyStream = null;
				var disposeStream = false;

				// Broadcast the headers received.
				NotifyOnPartHeader(PartNumber, headers, ref bodyStream, ref disposeStream);

				// If we're expecting a file...
				if (headers.ContainsKey("Content-Disposition"))
				{
					var name = GetFormFieldName(headers["Content-Disposition"]);
					var filename = GetFormFieldFilename(headers["Content-Disposition"]);
					var contentType = "";
					
					if (headers.ContainsKey("Content-Type"))
						contentType = headers["Content-Type"];

					// Only parts whose disposition carries a filename are offered as files.
					if (!string.IsNullOrEmpty(filename))
						NotifyOnFormFileAvailable(name, filename, contentType, ref bodyStream, ref disposeStream);
				}

				// If the client has requested a Stream (probably
				// for the body of the message, but not forced) then 
				// read the body of the message into the Stream.
				if (bodyStream != null)
				{
					var pos1 = stream.Position;
					var pos2 = bodyStream.Position;
					// First assumes another part follows; if that boundary is never found, both
					// streams are rewound and the read repeats looking for the closing boundary.
					if (!StreamReaderTool.ReadLine(stream, bodyStream, crlf + newPartBoundary + crlf))
					{
						stream.Position = pos1;
						bodyStream.Position = pos2;
						// Its result is ignored, so a body with neither boundary is written out in
						// full up to the end of the input.
						StreamReaderTool.ReadLine(stream, bodyStream, crlf + endPartBoundary + crlf);
					}
				}
				else
				{
					// Otherwise, read a string into the memory.
					do
					{
						line = StreamReaderTool.ReadLine(stream);
						// The boundary line is consumed here, which is why the header loop does
						// not see it.
						if (line.Equals(newPartBoundary) || line.Equals(endPartBoundary))
							break;

						bodyStrings.Add(line);
					} while (stream.Position < stream.Length);
				}

				// Broadcast the data received.
				NotifyOnPartBody(PartNumber, headers, bodyStrings, bodyStream);

				// Broadcast only the important parts.
				if (headers.ContainsKey("Content-Disposition"))
				{
					var name = GetFormFieldName(headers["Content-Disposition"]);
					var value = GetFormFieldValue(bodyStrings); // only for form fields
					var filename = GetFormFieldFilename(headers["Content-Disposition"]); // only for form files
					var contentType = ""; // only for form files
					
					if (headers.ContainsKey("Content-Type"))
						contentType = headers["Content-Type"];

					// A part is a file event only if a body stream was supplied, whatever the
					// headers say.
					if (bodyStream == null)
						NotifyOnFormField(name, value);
					else
						NotifyOnFormFile(name, filename, contentType, bodyStream);
				}

				// Closes streams if we are in charge of doing so.
				if (bodyStream != null && disposeStream)
					bodyStream.Dispose();

				// Part numbers start at 0 and grow by one per part.
				++PartNumber;
			}
		}

		#endregion


		#region Private .: Methods :.

		/// <summary>
		/// Extracts the Field Name from a MultiPart form's
		/// "Content-Disposition" header.
		/// </summary>
		/// <param name="contentDisposition">The Content-Disposition element of the 
		/// MultiPart form header.</param>
		/// <returns>The field name embedded in the Content-Disposition or 
		/// null if none found.</returns>
		private static string GetFormFieldName(string contentDisposition)
		{
			if (string.IsNullOrEmpty(contentDisposition))
				return null;

			var contentDispositionParts = contentDisposition.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

			// Only form-data dispositions are searched, and the match is case-sensitive.
			if (contentDispositionParts.Count() > 0 && contentDispositionParts[0].Equals("form-data"))
			{
				for (var i = 1; i < contentDispositionParts.Count(); i++)
				{
					var part = contentDispositionParts[i];

					var sep = part.IndexOf('=');
					if (sep > -1)
					{
						var partName = part.Substring(0, sep).Trim();
						// Quotes are stripped from both ends of name and value, so name="a" gives
						// a.
						while (partName.StartsWith("\""))
							partName = partName.Substring(1);
						while (partName.EndsWith("\""))
							partName = partName.Substring(0, partName.Length - 1);

						var partValue = part.SafeSubstring(sep + 1, part.Length).Trim();
						while (partValue.StartsWith("\""))
							partValue = partValue.Substring(1);
						while (partValue.EndsWith("\""))
							partValue = partValue.Substring(0, partValue.Length - 1);

						if (partName.Equals("name"))
							return partValue;
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Extracts the Field filename from a MultiPart form's 
		/// "Content-Disposition" header.
		/// </summary>
		/// <param name="contentDisposition">The Content-Disposition element of the 
		/// MultiPart form header.</param>
		/// <returns>The field filename embedded in the Content-Disposition or 
		/// null if none found.</returns>
		private static string GetFormFieldFilename(string contentDisposition)
		{
			if (string.IsNullOrEmpty(contentDisposition))
				return null;

			var contentDispositionParts = contentDisposition.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

			if (contentDispositionParts.Count() > 0 && contentDispositionParts[0].Equals("form-data"))
			{
				for (var i = 1; i < contentDispositionParts.Count(); i++)
				{
					var part = contentDispositionParts[i];

					var sep = part.IndexOf('=');
					if (sep > -1)
					{
						var partName = part.Substring(0, sep).Trim();
						while (partName.StartsWith("\""))
							partName = partName.Substring(1);
						while (partName.EndsWith("\""))
							partName = partName.Substring(0, partName.Length - 1);

						var partValue = part.SafeSubstring(sep + 1, part.Length).Trim();
						while (partValue.StartsWith("\""))
							partValue = partValue.Substring(1);
						while (partValue.EndsWith("\""))
							partValue = partValue.Substring(0, partValue.Length - 1);

						if (partName.Equals("filename"))
							return partValue;
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Gets all lines of text stored in a List and 
		/// Appends them together into a single string.
		/// </summary>
		/// <param name="bodyStrings">The Lines of text to
		/// append together.</param>
		/// <returns>All content appended together in a single string</returns>
		private static string GetFormFieldValue(List<string> bodyStrings)
		{
			if (bodyStrings == null)
				return null;

			if (bodyStrings.Count <= 0)
				return null;

			// Lines are joined with CRLF, so line breaks in a field value are kept; no
			// lines gives null.
			var sb = new StringBuilder();
			foreach (var s in bodyStrings)
				sb.Append(s).Append("\r\n");
			sb.Length -= 2;
			return sb.ToString();
		}

		#endregion
	}
}
