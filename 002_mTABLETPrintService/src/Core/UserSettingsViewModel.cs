using System.ComponentModel;
using System.IO;
using mTABLET_Print_Service.Extensions;

namespace mTABLET_Print_Service.Core
{
    /// <summary>
    /// The settings window edits a copy of the user settings; GetUserSettings holds the accepted
    /// settings that every part of the service reads.
    /// </summary>
    public class UserSettingsViewModel : INotifyPropertyChanged
    {
        private readonly UserSettings editedSettings = new UserSettings();

        public static UserSettings GetUserSettings { get; private set; } = new UserSettings();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The edited file storage folder; null when none is set.
        /// </summary>
        public DirectoryInfo FileStoragePath
        {
            get { return editedSettings.FileStoragePath == null ? null : new DirectoryInfo(editedSettings.FileStoragePath); }
            set
            {
                editedSettings.FileStoragePath = value?.FullName;
                NotifyPropertyChanged(nameof(FileStoragePath));
            }
        }

        /// <summary>
        /// Makes the settings the accepted ones and starts editing a copy of them.
        /// </summary>
        public void SetUserSettings(UserSettings userSettings)
        {
            GetUserSettings = userSettings;
            DiscardChanges();
        }

        public bool HasUnsavedChanges()
        {
            return !editedSettings.CompareProperties(GetUserSettings);
        }

        public void AcceptChanges()
        {
            GetUserSettings.CopyProperties(editedSettings);
        }

        public void DiscardChanges()
        {
            editedSettings.CopyProperties(GetUserSettings);
            NotifyPropertyChanged();
        }

        private void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
