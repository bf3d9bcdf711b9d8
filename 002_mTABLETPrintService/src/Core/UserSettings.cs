/*
 * Holds per-user print, file-naming and branding settings. Most values are plain auto-properties
 * with defaults. Three string properties hide blank values behind fallbacks: FileStoragePath
 * reports null, FileNameTemplate reports a default template, and LogoPath reports a bundled image
 * under the application base directory.
 */
using System;
using System.IO;
using System.Windows;

namespace mTABLET_Print_Service.Core
{
    public class UserSettings
    {
        private string fileStoragePath = "";
        private string fileNameTemplate = "";
        private string logoPath = "";

        public double OffsetXCm { get; set; } = 0;
        public double OffsetYCm { get; set; } = 0;
        public string FileStoragePath
        {
            get
            {
                // Blank or whitespace paths come back as null, so callers test one value for "not
                // set".
                return string.IsNullOrWhiteSpace(fileStoragePath) ? null : fileStoragePath;
            }
            set
            {
                fileStoragePath = value;
            }
        }

        public bool CustomFileNameTemplateEnabled { get; set; } = false;
        public string FileNameTemplate
        {
            get
            {
                // The default template gives the measurement type, an underscore, then a
                // dash-separated date and time.
                return string.IsNullOrWhiteSpace(fileNameTemplate) ?
                    "[m_type]_[m_date(yyyy-MM-dd_HH-mm-ss)]" :
                    fileNameTemplate;
            }
            set
            {
                // A blank assignment keeps the previous template rather than clearing it.
                fileNameTemplate = string.IsNullOrWhiteSpace(value) ? fileNameTemplate : value;
            }
        }


        public string LogoPath
        {
            get
            {
                return string.IsNullOrWhiteSpace(logoPath) ?
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\garridor_logo.png") :
                    logoPath;
            }
            set
            {
                logoPath = value;
            }
        }


        /// <summary>
        /// Defaults to the machine name.
        /// </summary>
        public string FriendlyName { get; set; } = Environment.MachineName;
        public string InstitutionName { get; set; } = "";
        

        public double ScaleX { get; set; } = 100;
        public double ScaleY { get; set; } = 100;

        public bool ShowWindowsNotifications { get; set; } = true;
    }
}
