/*
 * Converts the 3D source file layout between free text, display text, member names and integers,
 * and holds a set of 3D playback options with default values. Text parsing tries substrings first,
 * then exact upper-case names, then a fallback, and gives TwoD for blank input. The settings class
 * keeps each option in a field with an initial value and exposes it through a property marked for
 * the configuration serializer. Both non-default constructors assign through those properties, so
 * the depth value is always stored as a multiple of 10 from 10 to 100.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Alvotor.Utilities.ConfigurationSerializer;
using Alvotor.Utilities.Extensions;

namespace Alvotor.AppCtrl.ArcsoftTMT.Settings
{
    /// <summary>
    /// Values 0 to 5 are contiguous, and Parse(int) accepts exactly these.
    /// </summary>
    public enum ArcsoftTMT3DSourceFileLayout
    {
        TwoD         = 0,
        Left_Right   = 1,
        Top_Down     = 2,
        Anaglyph     = 3,
        Line_Interleave = 4,
        Checkerboard    = 5,
    }

    public enum ArcsoftTMT3DTVConfiguration
    {
        Other                    = 0,
        Intel_S3D                = 1,
        AMD_HD3D                 = 2,
        LCD_Micropolarized       = 3,
        DLP_3DReady_HDTV         = 4
    }

    public static class ArcsoftTMT3DSourceFileLayoutHelper
    {
        #region Public methods
        /// <summary>
        /// The substring checks run in a fixed order and the first match wins, so "Top/Left" yields
        /// Left_Right because "Left" is tested before "Top", and " left/right " yields Left_Right
        /// regardless of case or padding.
        /// </summary>
        public static ArcsoftTMT3DSourceFileLayout Parse(string sourceFileLayout)
        {
            // Null, empty or whitespace-only input returns TwoD instead of throwing, so a missing
            // setting reads as plain 2D.
            if (String.IsNullOrWhiteSpace(sourceFileLayout)) {
                return ArcsoftTMT3DSourceFileLayout.TwoD;
            }

            if (sourceFileLayout.Contains("Left", StringComparison.OrdinalIgnoreCase)) {
                return ArcsoftTMT3DSourceFileLayout.Left_Right;
            }

            if (sourceFileLayout.Contains("Top", StringComparison.OrdinalIgnoreCase)) {
                return ArcsoftTMT3DSourceFileLayout.Top_Down;
            }

            if (sourceFileLayout.Contains("anaglyph", StringComparison.OrdinalIgnoreCase)) {
                return ArcsoftTMT3DSourceFileLayout.Anaglyph;
            }

            if (sourceFileLayout.Contains("Line", StringComparison.OrdinalIgnoreCase)) {
                return ArcsoftTMT3DSourceFileLayout.Line_Interleave;
            }

            if (sourceFileLayout.Contains("Checkerboard", StringComparison.OrdinalIgnoreCase)) {
                return ArcsoftTMT3DSourceFileLayout.Checkerboard;
            }

            // Upper-casing and trimming let " twod " match the TWOD case.
            switch (sourceFileLayout.ToUpper().Trim()) {

                case "TWOD":
                    return ArcsoftTMT3DSourceFileLayout.TwoD;

                case "LEFT/RIGHT":
                    return ArcsoftTMT3DSourceFileLayout.Left_Right;

                case "TOP/DOWN":
                    return ArcsoftTMT3DSourceFileLayout.Top_Down;

                case "ANAGLYPH":
                    return ArcsoftTMT3DSourceFileLayout.Anaglyph;

                case "LINE INTERLEAVE":
                    return ArcsoftTMT3DSourceFileLayout.Line_Interleave;

                case "CHECKERBOARD":
                    return ArcsoftTMT3DSourceFileLayout.Checkerboard;

                default:
                    break;
            }
            // Text that matches no substring or case ends here; for example "2D" contains none of
            // the keywords and is not a listed name, so it reaches this call with TwoD and true.
            return sourceFileLayout.TryParse(ArcsoftTMT3DSourceFileLayout.TwoD, true);
        }

        /// <summary>
        /// Enum.IsDefined rejects any integer outside 0 to 5, so 7 or -1 returns TwoD rather than
        /// an out-of-range enum value.
        /// </summary>
        public static ArcsoftTMT3DSourceFileLayout Parse(int sourceFileLayout)
        {
            if (Enum.IsDefined(typeof(ArcsoftTMT3DSourceFileLayout), sourceFileLayout)) {
                return (ArcsoftTMT3DSourceFileLayout)sourceFileLayout;
            }
            return ArcsoftTMT3DSourceFileLayout.TwoD;
        }

        /// <summary>
        /// For defined members this is the inverse of Parse(int): Parse(ToInteger(x)) gives back x.
        /// </summary>
        public static int ToInteger(ArcsoftTMT3DSourceFileLayout sourceFileLayout)
        {
            return (int)sourceFileLayout;
        }

        /// <summary>
        /// Returns the member name such as "Left_Right", not the display text; Enum.GetName returns
        /// null for a value cast from an undefined integer.
        /// </summary>
        public static string ToString(ArcsoftTMT3DSourceFileLayout sourceFileLayout)
        {
            return Enum.GetName(typeof(ArcsoftTMT3DSourceFileLayout), sourceFileLayout);
        }

        /// <summary>
        /// Each display text except "2D" parses back to the same member through Parse(string)'s
        /// substring checks; for example "Line Interleave" contains "Line" and yields
        /// Line_Interleave.
        /// </summary>
        public static string ToPrettyString(ArcsoftTMT3DSourceFileLayout sourceFileLayout)
        {
            switch (sourceFileLayout) {

                case ArcsoftTMT3DSourceFileLayout.TwoD:
                    return "2D";

                case ArcsoftTMT3DSourceFileLayout.Left_Right:
                    return "Left/Right";

                case ArcsoftTMT3DSourceFileLayout.Top_Down:
                     return "Top/Down";

                case ArcsoftTMT3DSourceFileLayout.Anaglyph:
                    return "Anaglyph";

                case ArcsoftTMT3DSourceFileLayout.Line_Interleave:
                    return "Line Interleave";

                case ArcsoftTMT3DSourceFileLayout.Checkerboard:
                    return "Checkerboard";
            };

            // Reached only for values none of the cases name, such as a cast from an undefined
            // integer, where Enum.GetName gives null.
            return Enum.GetName(typeof(ArcsoftTMT3DSourceFileLayout), sourceFileLayout);
        }
        #endregion
    }

    [RobustConfigurationContract(Name = "Configuration", Namespace = "http://www.alvotor.com/appctrl/arcsofttmt/2012")]
    public class ArcsoftTMT3DSettings
    {
        #region Private members
        /// <summary>
        /// Field initializers set the defaults kept by the parameterless constructor; they bypass
        /// the property setters, so 40 for depth is not normalized but already lies on the allowed
        /// grid.
        /// </summary>
        private bool                        _alwaysPlay3DBlurayIn3D          = true;
        private bool                        _alwaysPlayFilesIn3D             = false;
        private bool                        _autodetectSourceFileLayout      = true;
        private ArcsoftTMT3DSourceFileLayout _sourceFileLayout               = ArcsoftTMT3DSourceFileLayout.TwoD;
        private int                         _depthPerception                       = 40;
        private ArcsoftTMT3DTVConfiguration _tvConfiguration                 = ArcsoftTMT3DTVConfiguration.Other;
        private bool                        _swapLeftRightForEyeStrain           = false;
        #endregion

        #region Constructors
        public ArcsoftTMT3DSettings()
        {
        }

        /// <summary>
        /// Assigns through the properties rather than the fields, so a depth of 47 is stored as 40.
        /// </summary>
        public ArcsoftTMT3DSettings(bool alwaysPlay3DBlurayIn3D, bool alwaysPlayFilesIn3D, bool autodetectSourceFileLayout, ArcsoftTMT3DSourceFileLayout sourceFileLayout, int depthPerception, ArcsoftTMT3DTVConfiguration tvConfiguration, bool swapLeftRightForEyeStrain)
        {
            AlwaysPlay3DBlurayIn3D  = alwaysPlay3DBlurayIn3D;
            AlwaysPlayFilesIn3D     = alwaysPlayFilesIn3D;
            AutodetectSourceFileLayout = autodetectSourceFileLayout;
            SourceFileLayout        = sourceFileLayout;
            DepthPerception         = depthPerception;
            TvConfiguration         = tvConfiguration;
            SwapLeftRightForEyeStrain = swapLeftRightForEyeStrain;
        }

        /// <summary>
        /// A null source throws ArgumentNullException; the copied values pass through the setters
        /// again, and since the source's depth is already normalized it is copied unchanged.
        /// </summary>
        public ArcsoftTMT3DSettings(ArcsoftTMT3DSettings settings)
        {
            if (settings == null) {
                throw new ArgumentNullException("settings");
            }

            AlwaysPlay3DBlurayIn3D = settings.AlwaysPlay3DBlurayIn3D;
            AlwaysPlayFilesIn3D    = settings.AlwaysPlayFilesIn3D;
            AutodetectSourceFileLayout = settings.AutodetectSourceFileLayout;
            SourceFileLayout       = settings.SourceFileLayout;
            DepthPerception        = settings.DepthPerception;
            TvConfiguration        = settings.TvConfiguration;
            SwapLeftRightForEyeStrain = settings.SwapLeftRightForEyeStrain;
        }
        #endregion

        #region Public properties
        [RobustConfigurationMember]
        public bool AlwaysPlay3DBlurayIn3D
        {
            get { return _alwaysPlay3DBlurayIn3D; }
            set { _alwaysPlay3DBlurayIn3D = value; }
        }

        [RobustConfigurationMember]
        public bool AlwaysPlayFilesIn3D
        {
            get { return _alwaysPlayFilesIn3D; }
            set { _alwaysPlayFilesIn3D = value; }
        }

        [RobustConfigurationMember]
        public bool AutodetectSourceFileLayout
        {
            get { return _autodetectSourceFileLayout; }
            set { _autodetectSourceFileLayout = value; }
        }

        [RobustConfigurationMember]
        public ArcsoftTMT3DSourceFileLayout SourceFileLayout
        {
            get { return _sourceFileLayout; }
            set { _sourceFileLayout = value; }
        }

        [RobustConfigurationMember]
        public int DepthPerception
        {
            get { return _depthPerception; }
            // Integer division truncates toward zero before multiplying back: 47 becomes 40, 123
            // becomes 120, and 5 becomes 0.
            set {
                _depthPerception = value;

                // Depth perception must be round-down to the nearest 10.
                _depthPerception = (_depthPerception / 10) * 10;
                // Values that truncate below 10, including 0 and negatives such as -15 (truncated
                // to -10), are raised to 10; values above 100 such as 120 are lowered to 100,
                // keeping the range 10 to 100.
                if (_depthPerception < 10) {
                    _depthPerception = 10;
                }
                if (_depthPerception > 100) {
                    _depthPerception = 100;
                }
            }
        }

        [RobustConfigurationMember]
        public ArcsoftTMT3DTVConfiguration TvConfiguration
        {
            get { return _tvConfiguration; }
            set { _tvConfiguration = value; }
        }

        [RobustConfigurationMember]
        public bool SwapLeftRightForEyeStrain
        {
            get { return _swapLeftRightForEyeStrain; }
            set { _swapLeftRightForEyeStrain = value; }
        }
        #endregion
    }
}
