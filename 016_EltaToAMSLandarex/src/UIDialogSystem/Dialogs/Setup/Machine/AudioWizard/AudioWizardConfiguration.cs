/*
 * Holds the audio wizard's list of entries and persists it by handing both saving and loading to
 * the shared ConfigurationTool robust-file routines, with the entry list marked as the serialized
 * member.
 */
using System.Collections.Generic;
using System.IO;
using Alvotor.Utilities.ConfigurationSerializer;
using EltaTo.Config;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine.AudioWizard
{
    [RobustConfigurationContract(Name = "AudioWizardConfiguration", Namespace = "http://www.alvotor.com/ams/2012")]
    public class AudioWizardConfiguration
    {
        /// <summary>
        /// Returns the stored list itself rather than a copy, so entries a caller adds or removes
        /// are what the next save writes.
        /// </summary>
        public List<AudioWizardConfigurationEntry> Entries
        {
            get { return _entries; }
        }

        public void SaveToFile(FileInfo fileInfo)
        {
            // Forwards this instance to the static overload, so both save paths share one
            // serialization call.
            SaveToFile(fileInfo, this);
        }

        public static void SaveToFile(FileInfo fileInfo, AudioWizardConfiguration item)
        {
            ConfigurationTool<AudioWizardConfiguration>.SaveToRobustFile(fileInfo, item);
        }

        public static AudioWizardConfiguration LoadFromFile(FileInfo fileInfo)
        {
            return ConfigurationTool<AudioWizardConfiguration>.LoadFromRobustFile(fileInfo);
        }

        // ================================================================================================
        // PRIVATE MEMBER VARIABLES
        // ================================================================================================
		[RobustConfigurationMember(Name = "Entries")]
		private List<AudioWizardConfigurationEntry> _entries = new List<AudioWizardConfigurationEntry>();
    }
}
