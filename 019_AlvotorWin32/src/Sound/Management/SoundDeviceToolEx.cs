using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Automation;
using Alvotor.Win32.VirtualMemory;
using Alvotor.Win32.WindowHandles;
using Alvotor.Win32.WindowMessages;
using Alvotor.Win32.WindowsVersion;

namespace Alvotor.Win32.Sound.Management
{
    /// <summary>
    /// Wrapper tool class for handling the Windows Control Panel, Sound applet.
    /// </summary>
    public class SoundDeviceToolEx : IDisposable
    {
        #region Internal Data

#pragma warning disable 0649
        /// <summary>
        /// Mirrors the Win32 LVITEM layout for a 32-bit list view process: every field is 4 bytes
        /// wide, so the offsets step by 4 and the structure spans 60 bytes (0 to 59). It is written
        /// into the list view's own process, so these offsets must match what that process reads,
        /// not what the calling process would lay out.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct LVITEM_32
        {
            [FieldOffset(0)]  public UInt32 mask;
            [FieldOffset(4)]  public Int32  iItem;
            [FieldOffset(8)]  public Int32  iSubItem;
            [FieldOffset(12)] public UInt32 state;
            [FieldOffset(16)] public UInt32 stateMask;
            [FieldOffset(20)] public IntPtr pszText; // LPWSTR
            [FieldOffset(24)] public Int32  cchTextMax;
            [FieldOffset(28)] public Int32  iImage;
            [FieldOffset(32)] public IntPtr lParam;
            [FieldOffset(36)] public Int32  iIndent;
            [FieldOffset(40)] public Int32  iGroupId;
            [FieldOffset(44)] public UInt32 cColumns;
            [FieldOffset(48)] public UInt32 puColumns; // PUINT
            [FieldOffset(52)] public Int32  piColFmt; // *int*****
            [FieldOffset(56)] public Int32  iGroup;
        }

        /// <summary>
        /// Mirrors LVITEM for a 64-bit list view process. Pointer-sized fields need 8-byte
        /// alignment, which is why pszText sits at 24 after 4 bytes of padding, lParam at 40 and
        /// puColumns at 64. Moving any offset makes LVM_GETITEM read the text pointer and buffer
        /// size from the wrong place.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct LVITEM_64
        {
            [FieldOffset(0)]  public UInt32 mask;
            [FieldOffset(4)]  public Int32  iItem;
            [FieldOffset(8)]  public Int32  iSubItem;
            [FieldOffset(12)] public UInt32 state;
            [FieldOffset(16)] public UInt32 stateMask;
            // -- 4 bytes padding
            [FieldOffset(24)] public IntPtr pszText; // LPWSTR
            [FieldOffset(32)] public Int32  cchTextMax;
            [FieldOffset(36)] public Int32  iImage;
            [FieldOffset(40)] public IntPtr lParam;
            [FieldOffset(48)] public Int32  iIndent;
            [FieldOffset(52)] public Int32  iGroupId;
            [FieldOffset(56)] public UInt32 cColumns;
            [FieldOffset(64)] public UInt32 puColumns; // PUINT
            [FieldOffset(72)] public Int32  piColFmt; // *int*****
            [FieldOffset(76)] public Int32  iGroup;
        }
#pragma warning restore 0649

        #endregion

        #region UI Automation

        private AutomationElement _eDialog;
        public AutomationElement DialogElement
        {
            get { return _eDialog; }
            private set
            {
                _eDialog = value;

                if (_eDialog == null) { Console.WriteLine("Dialog Element is empty!"); }
                else                  { Console.WriteLine("Dialog Element is assigned!"); }
            }
        }

        private AutomationElement _eOKButton;
        public AutomationElement OKButtonElement
        {
            get { return _eOKButton; }
            private set { _eOKButton = value; }
        }

        private AutomationElement _ePlaybackTab;
        public AutomationElement PlaybackTabElement
        {
            get { return _ePlaybackTab; }
            private set { _ePlaybackTab = value; }
        }

        private AutomationElement _eSetDefaultButton;
        public AutomationElement SetDefaultButtonElement
        {
            get { return _eSetDefaultButton; }
            private set { _eSetDefaultButton = value; }
        }

        private AutomationElement _eList;
        public AutomationElement ListBoxElement
        {
            get { return _eList; }
            private set { _eList = value; }
        }

        #endregion

        #region Properties -------------------------------------------------------------------------

        private List<SoundOutputDevice> _devices;
        /// <summary>
        /// List of valid sound output devices.
        /// </summary>
        public List<SoundOutputDevice> Devices
        {
            get
            {
                // This guarantees that the list of devices is never null.
                if (_devices == null) {
                    _devices = new List<SoundOutputDevice>();
                }

                return _devices;
            }
            private set { _devices = value; }
        }

        #endregion

        // ==========================================================================================
        #region Constructors
        // ==========================================================================================

        /// <summary>
        /// Constructor for the Sound Device Manager Tool class. Default
        /// constructor.
        /// </summary>
        public SoundDeviceToolEx() {
        }

        #endregion

        // ==========================================================================================
        // Public methods
        // ==========================================================================================
        #region IDisposable Support

        /// <summary>
        /// Tidys up all allocated resources.
        /// </summary>
        public void Dispose()
        {
            Devices.Clear();
            Close();
        }

        #endregion

        // ==========================================================================================
        #region Public Methods
        // ==========================================================================================

        private void InitializeElements()
        {
            DialogElement        = null;
            OKButtonElement      = null;
            PlaybackTabElement   = null;
            SetDefaultButtonElement = null;
            ListBoxElement       = null;
        }

        /// <summary>
        /// Helper to find the Window for the control panel applet.
        /// </summary>
        private void FindControlPanelApplet()
        {
            // Make sure 'dialog' is nulled
            InitializeElements();

            //
            // Find the applet window by its name
            int count = 50;
            // Polls up to 50 times with a 100 ms pause, so the applet gets about five seconds to
            // appear after being launched. The loop ends early as soon as a top-level window named
            // "Sound" is found, and DialogElement stays null if none appears in time.
            while (this.DialogElement == null && count > 0) {
                Thread.Sleep(100); // give control panel applet a chance to appear on screen
                AutomationElement root = AutomationElement.RootElement;
                Condition condition1 = new PropertyCondition(AutomationElement.NameProperty, "Sound", PropertyConditionFlags.IgnoreCase);

                // Element | Children searches only the desktop root and its direct children. The
                // applet must therefore be a top-level window, and the first one whose name
                // matches "Sound" (ignoring case) is the one taken.
                DialogElement = root.FindFirst(
                    TreeScope.Element | TreeScope.Children, condition1
                );
                count--;
            }

            // Element lookup and device reading run only after the wait loop. When no dialog was
            // found, FindAppletElements returns at once and Devices is left unchanged.
            FindAppletElements(DialogElement);
            if (ListBoxElement != null)
            {
                // ReadDeviceEntries repeats the IsOpen check, so the device list is filled only
                // when the dialog, list, OK button and Set Default button were all found with real
                // window handles.
                ReadDeviceEntries((IntPtr)ListBoxElement.Current.NativeWindowHandle);
            }
        }

        /// <summary>
        /// Finds specific sound control panel applet elements we need to control.
        /// </summary>
        /// <param name="element">Top level control panel 'Sound' applet window.</param>
        private void FindAppletElements(AutomationElement element)
        {
            // Walks the whole content-view subtree depth first. Each element is matched by its
            // English name and localized control type, so on a non-English system nothing matches
            // and the element properties stay null. If several elements match, the last one
            // visited wins.
            if (element == null) { return; }

            TreeWalker treeWalker = TreeWalker.ContentViewWalker;
            AutomationElement elementChild = treeWalker.GetFirstChild(element);
            while (elementChild != null)
            {
                if (elementChild.Current.Name.Equals("OK"))
                    if (elementChild.Current.LocalizedControlType.Equals("button")) {
                        OKButtonElement = elementChild;
                    }

                if (elementChild.Current.Name.Equals("Set Default"))
                    if (elementChild.Current.LocalizedControlType.Equals("button")) {
                        SetDefaultButtonElement = elementChild;
                    }

                if (elementChild.Current.Name.Equals("Playback"))
                    if (elementChild.Current.LocalizedControlType.Equals("tab item")) {
                        PlaybackTabElement = elementChild;
                    }

                if (elementChild.Current.Name.Equals("Select a playback device below to modify its settings:"))
                    if (elementChild.Current.LocalizedControlType.Equals("list")) {
                        ListBoxElement = elementChild;
                    }


                // Recurses before moving to the next sibling, so nested controls such as the list
                // inside the tab page are also reached.
                FindAppletElements(elementChild);

                elementChild = treeWalker.GetNextSibling(elementChild);
            }
        }            

        /// <summary>
        /// Reads the device items from the Control Panel.
        /// </summary>
        /// <param name="listViewHandle">ListView HANDLE of device items.</param>
        private void ReadDeviceEntries(IntPtr listViewHandle)
        {
            // The list is cleared before any early return, so a failed read leaves Devices empty
            // rather than stale.
            Devices.Clear();

            if (!IsOpen())
            {
                return; // no control panel is open
            }

            if (listViewHandle == IntPtr.Zero)
            {
                return; // no control panel list box is open
            }

            IntPtr result = WindowMessageTool.SendMessage(listViewHandle, LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero);
            // A device's ID is its row index at the time of reading. SetDefault relies on this
            // when it moves the selection to that row, so the list must be read again if the
            // applet's rows change.
            for (int deviceID = 0; deviceID < result.ToInt32(); deviceID++)
            {
                // Reads sub-items 0, 1 and 2 of each row as name, periheral and description. Every
                // cell is a separate cross-process round trip.
                Devices.Add(new SoundOutputDevice(deviceID,
                            GetListBoxEntry(listViewHandle, deviceID, 0), // Name
                            GetListBoxEntry(listViewHandle, deviceID, 1), // Periheral
                            GetListBoxEntry(listViewHandle, deviceID, 2)  // Description
                            ));
            }
        }

        /// <summary>
        /// Shows the Control Panel Sound applet.
        /// </summary>
        public void Open()
        {
            // IsOpen is true only once all the required elements were found. A half-found earlier
            // attempt therefore launches the applet again.
            if (IsOpen()) { return; }                       // already open

            ProcessStartInfo info = new ProcessStartInfo
                                    {
                                        FileName  = "rundll32.exe",
                                        Arguments = "shell32.dll,Control_RunDLL mmsys.cpl"
                                    };
            Process process = new Process { StartInfo = info };
            process.Start();

            FindControlPanelApplet();                       // find applet window
        }

        /// <summary>
        /// Checks if the dialog is open.
        /// </summary>
        /// <returns>Returns true if the Output Device dialog window is open,
        /// false otherwise.</returns>
        public Boolean IsOpen()
        {
            if (DialogElement != null) {
                // NativeWindowHandle is 0 for elements that have no native window or that have
                // gone away. Requiring it to be greater than zero keeps the later SendMessage
                // calls pointed at real windows.
                if (GetNativeHandle(DialogElement) > 0) {
                    if (ListBoxElement != null) {
                        if (ListBoxElement.Current.NativeWindowHandle > 0) {
                            if (OKButtonElement != null) {
                                if (OKButtonElement.Current.NativeWindowHandle > 0) {
                                    if (SetDefaultButtonElement != null) {
                                        if (SetDefaultButtonElement.Current.NativeWindowHandle > 0) {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Closes the dialog and resets the found applet elements.
        /// </summary>
        public void Close()
        {
            Console.WriteLine("Closing!");

            // PostMessage queues WM_CLOSE and returns without waiting, so the window may still
            // exist when the elements are reset just below.
            if (DialogElement != null) {
                // Close the dialog using a polite request
                try {
                    WindowMessageTool.PostMessage((IntPtr)DialogElement.Current.NativeWindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
                catch (ElementNotAvailableException) { } // window already gone
            }
            
            // Forgets all the elements so that IsOpen returns false and the next Open launches and
            // searches again.
            InitializeElements();
        }

        /// <summary>
        /// Finds a specified device by name and periheral type.
        /// </summary>
        /// <param name="name">Name of device.</param>
        /// <param name="periheral">Periheral type of device.</param>
        /// <returns>Returns the output device if found, or null otherwise.</returns>
        public SoundOutputDevice FindDevice(String name, String periheral)
        {
            foreach (SoundOutputDevice device in Devices)
            {
                if (device.Name.Equals(name))
                {
                    if (device.Periheral.Equals(periheral))
                    {
                        return device;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a specified device by description.
        /// </summary>
        /// <param name="description">Device description.</param>
        /// <returns>Returns the output device if found, or null otherwise.</returns>
        public SoundOutputDevice FindDevice(String description)
        {
            foreach (SoundOutputDevice device in Devices)
            {
                // Compares against the device's ToString result, so this matches only a
                // description string in exactly that format.
                if (device.ToString().Equals(description))
                {
                    return device;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the current default device.
        /// </summary>
        /// <returns>Returns the current default device, or null if not found.</returns>
        public SoundOutputDevice GetDefault()
        {
            foreach (SoundOutputDevice device in Devices)
            {
                if (device.IsDefault)
                {
                    return device;
                }
            }

            // Returns null when Devices is empty or when no entry reports IsDefault.
            return null; // not found!?
        }

        /// <summary>
        /// Sets a specified device as the default.
        /// </summary>
        /// <param name="device">Output device to set as the default.</param>
        public void SetDefault(SoundOutputDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // Opening also reads the device list again. If the ID was taken from an earlier list,
            // it is still used as a row index into the new one.
            if (!IsOpen())
            {
                Open();
            }

            if (!IsOpen())
            {
                throw new Exception("Unable to open Sound Control Panel");
            }

            if (ListBoxElement != null)
            {
                if (ListBoxElement.Current.NativeWindowHandle > 0)
                {
                    // Passes Devices.Count as the row count. A device ID at or beyond that count
                    // makes SelectListItem throw ArgumentException.
                    SelectListItem((IntPtr)ListBoxElement.Current.NativeWindowHandle, device.ID, Devices.Count);
                }
            }

            if (SetDefaultButtonElement != null)
            {
                if (SetDefaultButtonElement.Current.NativeWindowHandle > 0)
                {
                    // The click acts on whichever row is currently highlighted, so it must come
                    // after SelectListItem.
                    ClickButton((IntPtr)SetDefaultButtonElement.Current.NativeWindowHandle);
                }
            }
        }

        #endregion

        // ==========================================================================================
        // Private methods
        // ==========================================================================================

        /// <summary>
        /// Helper method to return the list box entry for a given index, for a list box that
        /// does NOT include a checkbox for each entry.
        /// </summary>
        /// <param name="listBoxHandle">ListBox window pointer to work with.</param>
        /// <param name="index">Index of list entry.</param>
        /// <param name="subItemID">Specified list sub item index value to retrieve.</param>
        /// <returns>Returns the ListBox string for the specified index.</returns>
        private static String GetListBoxEntry(IntPtr listBoxHandle, int index, int subItemID)
        {
            // Need process id, so that we can read memory from this processes list box entries
            IntPtr processId;
            // LVM_GETITEM fills an LVITEM in the list view owner's address space, so the owning
            // process is needed to allocate and read memory there.
            ProcessTool.GetWindowThreadProcessId(listBoxHandle, out processId);

            if (processId.Equals(IntPtr.Zero))
            {
                throw new Exception("Failed to get List Box Process ID");
            }
   
            IntPtr remoteProcessMemoryPointer = IntPtr.Zero;
            IntPtr processHandle = ProcessTool.OpenProcess(ProcessTool.Access.AllAccess, false, processId);
            if (processHandle.Equals(IntPtr.Zero)) {
                throw new Exception("Failed to get List Box Process Handle");
            }

            // ListBox entries are form using the LVITEM structure, so build one of those
            //
            // mask           : A bit flag indicating the kind of data to be set;
            //                  #define LVIF_TEXT       0x00000001
            // iItem          : The one-based index of the item to which this structure refers.
            // iSubItem       : The one-based index of the subitem to which this structure refers
            // state          : A value specifying the current state of the item.
            // stateMask      : state mask needs to be zero or the function fails - see link 1.
            // pszText        : The address of a NULL-terminated string containing the item text. If this member is the LPSTR_TEXTCALLBACK value, the parent window is responsible for storing the text.
            // cchTextMax     : The size of the buffer pointed to by the pszText member, in characters. If pszText is the LPSTR_TEXTCALLBACK, this member is ignored.
            // iImage         : The zero-based index of the list view item's icon.
            // lParam         : An application-defined value associated with the item specified by aiItem. This parameter will be ignored if the LVM_GETITEM method is being used.
            // iIndent        : The number of image widths that the item should be indented. Indent only applies in the first subitem of the item.
            // iGroupId       : The ID of the group to which this item belongs
            // cColumns       : The number of tile view columns to display. Windows Vista and later. No longer used by the item display - see link 2.
            // puColumns      : A pointer to an array of integers that identify the subitems to display in this tile. The array will also indicate the order in which the subitems will appear. Windows Vista and later. No longer used by the item display - see link 2.
            // piColFmt       : Same set of bit flags is used in the piColFmt member of LVITEM.
            // iGroup         : Index of a group in a list view with the LVS_EX_AUTOARRANGE extended style.
            //
            // For 32-bit Windows, the structure size is 60 bytes.

            // Handle OS specific Platform bit size - note, we need a seperate struct as some members are aligned/structured
            // differently for 64-bit operating systems.
            if (DetermineWinOSVersion.OSBittage() == 64)
            {
                LVITEM_64 lvi = new LVITEM_64();
                try
                {
                    // IMPORTANT
                    // (1) We allocate extra memory, and position the lvitem.pszText at an offset
                    //     from the rest of the LVITEM structure - this means we create a buffer
                    //     within an already allocated buffer.
                    // (2) (1) above is achieved by specifying lvitem.pszText is initalised to
                    //     processID.ToInt32() + Marshal.SizeOf(lvitem) - but note the slightly
                    //     odd special case for Windows 7 - see below.
                    remoteProcessMemoryPointer = VirtualAllocEx.Call(processHandle, IntPtr.Zero, (UInt32)(1024 + Marshal.SizeOf(lvi)), VirtualAllocEx.AllocationType.Commit, VirtualAllocEx.MemoryProtection.ReadWrite);
                    if (remoteProcessMemoryPointer.Equals(IntPtr.Zero))
                    {
                        throw new Exception("Failed to allocate remote process memory");
                    }

                    lvi.mask      = 0x001; // LVIF_TEXT - set so we can retrieve a valid 'pszText' string Value
                    lvi.iItem     = index;
                    lvi.iSubItem  = subItemID;

                    // Hack - special handling required for Windows 7
                    if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1) {
                        // ToInt32 throws OverflowException if the remote address does not fit in
                        // 32 bits. The ToInt64 branch below has no such limit.
                        lvi.pszText = new IntPtr(remoteProcessMemoryPointer.ToInt32() + Marshal.SizeOf(lvi));
                    }
                    else {
                        // Windows Vista, XP and other versions
                        lvi.pszText = new IntPtr(remoteProcessMemoryPointer.ToInt64() + Marshal.SizeOf(lvi));
                    }

                    // 255 characters of UTF-16 text take 510 bytes, which fits inside the
                    // 1024-byte area that follows the structure.
                    lvi.cchTextMax = 255;
                    IntPtr localProcessMemoryPointer = Marshal.AllocHGlobal(Marshal.SizeOf(lvi));
                    // fDeleteOld is true on freshly allocated, uninitialized memory. This is
                    // tolerated here only because every field of this structure is a blittable
                    // value.
                    Marshal.StructureToPtr(lvi, localProcessMemoryPointer, true);

                    IntPtr bytesWritten = IntPtr.Zero;
                    // IMPORTANT: only write the bytesize of the lvitem struct - do not overrun with a length
                    // that includes the string size.
                    ProcessTool.WriteProcessMemory(processHandle, remoteProcessMemoryPointer, localProcessMemoryPointer, (IntPtr)System.Runtime.InteropServices.Marshal.SizeOf(lvi), out bytesWritten);
                    Marshal.FreeHGlobal(localProcessMemoryPointer);

                    // SendMessage blocks until the list view has copied the text into the remote
                    // buffer, so the read below sees the filled result.
                    WindowMessageTool.SendMessage(listBoxHandle, LVM_GETITEM, IntPtr.Zero, remoteProcessMemoryPointer);

                    // Now read the allocated memory - with the LVITEM struct filled with
                    // the required item information.
                    localProcessMemoryPointer = Marshal.AllocHGlobal(1024 + Marshal.SizeOf(lvi));

                    IntPtr bytesRead = IntPtr.Zero;
                    // Reads a fixed 1084 bytes. That is exactly 60 + 1024 for the 32-bit layout,
                    // but 20 bytes short of the 1104-byte 64-bit block, so the end of the text
                    // area is not copied.
                    ProcessTool.ReadProcessMemory(processHandle, remoteProcessMemoryPointer, localProcessMemoryPointer, (IntPtr)1084, out bytesRead);

                    String s = String.Empty;

                    // Hack - special handling for Windows 7
                    if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1) {
                        s = Marshal.PtrToStringAnsi(new IntPtr(localProcessMemoryPointer.ToInt32() + (UInt32)Marshal.SizeOf(lvi)));
                    }
                    else {
                        // The text starts right after the structure, at the same offset pszText
                        // was given in the remote block.
                        s = Marshal.PtrToStringAnsi(new IntPtr(localProcessMemoryPointer.ToInt64() + (UInt32)Marshal.SizeOf(lvi)));
                    }

                    Marshal.FreeHGlobal(localProcessMemoryPointer);

                    return s;
                }
                finally
                {
                    // Free allocated process memory
                    VirtualFreeEx.Call(processHandle, remoteProcessMemoryPointer, 1024 + Marshal.SizeOf(lvi), VirtualFreeEx.FreeType.Release);
                    // and close process handle
                    WindowHandleTool.CloseHandle(processHandle);
                }
            }
            else
            {
                LVITEM_32 lvi = new LVITEM_32();
                try
                {
                    // IMPORTANT
                    // (1) We allocate extra memory, and position the lvitem.pszText at an offset
                    //     from the rest of the LVITEM structure - this means we create a buffer
                    //     within an already allocated buffer.
                    // (2) (1) above is achieved by specifying lvitem.pszText is initalised to
                    //     processID.ToInt32() + Marshal.SizeOf(lvitem).
                    remoteProcessMemoryPointer = VirtualAllocEx.Call(processHandle, IntPtr.Zero, (UInt32)(1024 + Marshal.SizeOf(lvi)), VirtualAllocEx.AllocationType.Commit, VirtualAllocEx.MemoryProtection.ReadWrite);
                    if (remoteProcessMemoryPointer.Equals(IntPtr.Zero))
                    {
                        throw new Exception("Failed to allocate remotr process memory");
                    }

                    lvi.mask      = 0x001; // LVIF_TEXT - set so we can retrieve a valid 'pszText' string value
                    lvi.iItem     = index;
                    lvi.iSubItem  = subItemID;
                    // 60 + 1024 bytes were allocated, so on 32-bit the text begins at offset 60 in
                    // both the remote block and the local copy.
                    lvi.pszText = new IntPtr(remoteProcessMemoryPointer.ToInt32() + Marshal.SizeOf(lvi));
                    lvi.cchTextMax = 255;
                    IntPtr localProcessMemoryPointer = Marshal.AllocHGlobal(Marshal.SizeOf(lvi));
                    Marshal.StructureToPtr(lvi, localProcessMemoryPointer, true);

                    IntPtr bytesWritten = IntPtr.Zero;
                    // IMPORTANT: only write the bytesize of the lvitem struct - do not overrun with a length
                    // that includes the string size.
                    ProcessTool.WriteProcessMemory(processHandle, remoteProcessMemoryPointer, localProcessMemoryPointer, (IntPtr)Marshal.SizeOf(lvi), out bytesWritten);
                    Marshal.FreeHGlobal(localProcessMemoryPointer);

                    WindowMessageTool.SendMessage(listBoxHandle, LVM_GETITEM, IntPtr.Zero, remoteProcessMemoryPointer);

                    // Now read the allocated memory - with the LVITEM struct filled with
                    // the required item information.
                    localProcessMemoryPointer = Marshal.AllocHGlobal(1024 + Marshal.SizeOf(lvi));

                    IntPtr bytesRead = IntPtr.Zero;
                    ProcessTool.ReadProcessMemory(processHandle, remoteProcessMemoryPointer, localProcessMemoryPointer, (IntPtr)1084, out bytesRead);

                    String s = Marshal.PtrToStringAnsi(new IntPtr(localProcessMemoryPointer.ToInt32() + (UInt32)Marshal.SizeOf(lvi)));
                    Marshal.FreeHGlobal(localProcessMemoryPointer);

                    return s;
                }
                finally
                {
                    // Free allocated process memory
                    VirtualFreeEx.Call(processHandle, remoteProcessMemoryPointer, 1024 + Marshal.SizeOf(lvi), VirtualFreeEx.FreeType.Release);
                    // and close process handle
                    WindowHandleTool.CloseHandle(processHandle);
                }
            }
        }

        /// <summary>
        /// Helper method to select a specific list box item.
        /// </summary>
        /// <param name="listBoxHandle">ListBox HANDLE to work with.</param>
        /// <param name="index">Index of item to select.</param>
        /// <param name="count">Number of items the ListBox has.</param>
        private static void SelectListItem(IntPtr listBoxHandle, int index, int count)
        {
            if (listBoxHandle.Equals(IntPtr.Zero))
            {
                throw new ArgumentException("listBoxPointer invalid");
            }

            if (count <= 0)
            {
                throw new ArgumentException("Count invalid (must be greater then zero)");
            }

            if (index < 0)
            {
                throw new ArgumentException("Index invalid (must be zero or greater)");
            }

            if (index >= count)
            {
                throw new ArgumentException("Index must be less than Count");
            }

            // Sends VK_UP once per row, which is enough to reach row 0 from any starting row.
            // After that, index presses of VK_DOWN land on the row. For example, with count 3 and
            // index 2: three ups, then two downs.
            for (int counter = 0; counter < count; counter++)
            {
                // use VK_UP to move the highlighted item to the top of the list.
                WindowMessageTool.SendMessage(listBoxHandle, WM_KEYDOWN, (IntPtr)VK_UP, IntPtr.Zero);
            }

            // No loop runs when index is 0, and the selection stays on the top row.
            for (int counter = 0; counter < index; counter++)
            {
                WindowMessageTool.SendMessage(listBoxHandle, WM_KEYDOWN, (IntPtr)VK_DOWN, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Helper to get the button state.
        /// </summary>
        /// <param name="buttonHandle">The control/button pointer.</param>
        /// <returns>Returns true if the button is enabled, false if it is either disabled or greyed-out.</returns>
        private static Boolean IsButtonEnabled(IntPtr buttonHandle)
        {
            if (buttonHandle.Equals(IntPtr.Zero))
            {
                throw new ArgumentException("buttonHandle invalid");
            }

            // WS_DISABLED is bit 0x08000000 of the window style, and it is set while the button is
            // disabled.
            IntPtr result = GetWindowLong.Call(buttonHandle, GetWindowLong.GWL.Style);
            Int32 buttonStyle = result.ToInt32();

            if ((buttonStyle & WS_DISABLED) == WS_DISABLED)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Helper to click a given button HANDLE.
        /// </summary>
        /// <param name="buttonHandle">Button HANDLE to click.</param>
        private static void ClickButton(IntPtr buttonHandle)
        {
            if (buttonHandle.Equals(IntPtr.Zero))
            {
                throw new ArgumentException("buttonHandle invalid");
            }

            // Sends the button-down and button-up messages with lParam 0, so the click position is
            // the button's top-left corner. SendMessage waits for each message to be handled,
            // keeping them in order.
            WindowMessageTool.SendMessage(buttonHandle, WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
            WindowMessageTool.SendMessage(buttonHandle, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }

        private static Int32 GetNativeHandle(AutomationElement element)
        {
            try { return element.Current.NativeWindowHandle; }
            catch (ElementNotAvailableException) { return 0; }
        }

        private static void InvokeElement(AutomationElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }
            
            object pattern;
            // Does nothing when the element does not support the Invoke pattern, and any exception
            // raised by Invoke is swallowed.
            if (element.TryGetCurrentPattern(InvokePattern.Pattern, out pattern))
            {
                InvokePattern invokePattern = pattern as InvokePattern;

                try {
                    if (invokePattern != null) { invokePattern.Invoke(); }
                }
                catch { }
            }
        }

        #region Imports ------------------------------------------------

        private const UInt32 WM_CLOSE          = 0x0010;

        /// <summary>
        /// 4096 is LVM_FIRST (0x1000), so this is the list view message for the item count, which
        /// returns the number of rows in the result.
        /// </summary>
        private const UInt32 LVM_GETITEMCOUNT  = 4096 + 4;
        #endregion
        #region ListBox imports ----------------------------------------

        /// <summary>
        /// LVM_FIRST + 5 is LVM_GETITEMA, the ANSI form, which is why the returned text is decoded
        /// with PtrToStringAnsi.
        /// </summary>
        private const UInt32 LVM_GETITEM        = 4096 + 5;
        private const UInt32 WM_KEYDOWN         = 0x0100;
        private const UInt32 VK_UP              = 0x0026;
        private const UInt32 VK_DOWN            = 0x0028;

        #endregion
        #region Button imports -------------------

        private const UInt32 WM_LBUTTONDOWN     = 0x0201;
        private const UInt32 WM_LBUTTONUP       = 0x0202;
        private const Int32  WS_DISABLED        = 0x08000000;

        #endregion

    }
}
