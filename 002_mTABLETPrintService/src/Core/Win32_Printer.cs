/*
 * Copies the properties of a WMI Win32_Printer management object into typed .NET properties, so
 * printer details can be read without indexing the raw object. The constructor fetches each
 * property by name and casts it to a nullable value type, an array or a string, so a property WMI
 * leaves empty becomes null instead of zero or false; the four datetime properties arrive as DMTF
 * strings and are converted. Win32_PrinterStatus turns the raw PrinterStatus number into
 * PrinterStatusEnum, and IsAvailable builds on it to decide whether the printer counts as usable.
 */
using System;
using mTABLET_Print_Service.Core.Enums;
using System.Management;

namespace mTABLET_Print_Service.Core
{
    /// <summary>
    /// All properties are settable, so values can be changed after construction; nothing here
    /// writes them back to WMI.
    /// </summary>
    public class Win32_Printer
    {
        /// <summary>
        /// Each cast must match the type WMI reports for that property: unboxing a value into a
        /// different numeric type, such as a uint32 into ushort?, throws InvalidCastException and
        /// fails the whole constructor. Indexing a property name the object lacks also throws, so
        /// obj needs to be a Win32_Printer instance.
        /// </summary>
        public Win32_Printer(ManagementBaseObject obj)
        {
            // Casting a null object to a nullable type yields null, so an unreported value stays
            // distinct from zero.
            Attributes = (uint?)obj["Attributes"];
            Availability = (ushort?) obj["Availability"];
            // Array properties come as typed arrays and are cast directly; a missing array stays
            // null rather than becoming empty.
            AvailableJobSheets = (string[]) obj["AvailableJobSheets"];
            AveragePagesPerMinute = (uint?) obj["AveragePagesPerMinute"];
            Capabilities = (ushort[]) obj["Capabilities"];
            CapabilityDescriptions = (string[]) obj["CapabilityDescriptions"];
            // Strings need no unboxing; a null value just leaves the property null.
            Caption = (string) obj["Caption"];
            CharSetsSupported = (string[]) obj["CharSetsSupported"];
            Comment = (string) obj["Comment"];
            ConfigManagerErrorCode = (uint?) obj["ConfigManagerErrorCode"];
            ConfigManagerUserConfig = (bool?) obj["ConfigManagerUserConfig"];
            CreationClassName = (string) obj["CreationClassName"];
            CurrentCapabilities = (ushort[]) obj["CurrentCapabilities"];
            CurrentCharSet = (string) obj["CurrentCharSet"];
            CurrentLanguage = (ushort?) obj["CurrentLanguage"];
            CurrentMimeType = (string) obj["CurrentMimeType"];
            CurrentNaturalLanguage = (string) obj["CurrentNaturalLanguage"];
            CurrentPaperType = (string) obj["CurrentPaperType"];
            Default = (bool?) obj["Default"];
            DefaultCapabilities = (ushort[]) obj["DefaultCapabilities"];
            DefaultCopies = (uint?) obj["DefaultCopies"];
            DefaultLanguage = (ushort?) obj["DefaultLanguage"];
            DefaultMimeType = (string) obj["DefaultMimeType"];
            DefaultNumberUp = (uint?) obj["DefaultNumberUp"];
            DefaultPaperType = (string) obj["DefaultPaperType"];
            DefaultPriority = (uint?) obj["DefaultPriority"];
            Description = (string) obj["Description"];
            DetectedErrorState = (ushort?) obj["DetectedErrorState"];
            DeviceID = (string) obj["DeviceID"];
            Direct = (bool?) obj["Direct"];
            DoCompleteFirst = (bool?) obj["DoCompleteFirst"];
            DriverName = (string) obj["DriverName"];
            EnableBIDI = (bool?) obj["EnableBIDI"];
            EnableDevQueryPrint = (bool?) obj["EnableDevQueryPrint"];
            ErrorCleared = (bool?) obj["ErrorCleared"];
            ErrorDescription = (string) obj["ErrorDescription"];
            ErrorInformation = (string[]) obj["ErrorInformation"];
            ExtendedDetectedErrorState = (ushort?) obj["ExtendedDetectedErrorState"];
            ExtendedPrinterStatus = (ushort?) obj["ExtendedPrinterStatus"];
            Hidden = (bool?) obj["Hidden"];
            HorizontalResolution = (uint?) obj["HorizontalResolution"];
            // WMI gives datetimes as DMTF strings, which are converted here; a missing one stays
            // null.
            InstallDate = obj["InstallDate"] is string installDate ? ManagementDateTimeConverter.ToDateTime(installDate) : null;
            JobCountSinceLastReset = (uint?) obj["JobCountSinceLastReset"];
            KeepPrintedJobs = (bool?) obj["KeepPrintedJobs"];
            LanguagesSupported = (ushort[]) obj["LanguagesSupported"];
            LastErrorCode = (uint?) obj["LastErrorCode"];
            Local = (bool?) obj["Local"];
            Location = (string) obj["Location"];
            MarkingTechnology = (ushort?) obj["MarkingTechnology"];
            MaxCopies = (uint?) obj["MaxCopies"];
            MaxNumberUp = (uint?) obj["MaxNumberUp"];
            MaxSizeSupported = (uint?) obj["MaxSizeSupported"];
            MimeTypesSupported = (string[]) obj["MimeTypesSupported"];
            Name = (string) obj["Name"];
            NaturalLanguagesSupported = (string[]) obj["NaturalLanguagesSupported"];
            Network = (bool?) obj["Network"];
            PaperSizesSupported = (ushort[]) obj["PaperSizesSupported"];
            PaperTypesAvailable = (string[]) obj["PaperTypesAvailable"];
            Parameters = (string) obj["Parameters"];
            PNPDeviceID = (string) obj["PNPDeviceID"];
            PortName = (string) obj["PortName"];
            PowerManagementCapabilities = (ushort[]) obj["PowerManagementCapabilities"];
            PowerManagementSupported = (bool?) obj["PowerManagementSupported"];
            PrinterPaperNames = (string[]) obj["PrinterPaperNames"];
            // PrinterState and PrinterStatus are separate values; only PrinterStatus feeds
            // Win32_PrinterStatus and IsAvailable.
            PrinterState = (uint?) obj["PrinterState"];
            PrinterStatus = (ushort?) obj["PrinterStatus"];
            PrintJobDataType = (string) obj["PrintJobDataType"];
            PrintProcessor = (string) obj["PrintProcessor"];
            Priority = (uint?) obj["Priority"];
            Published = (bool?) obj["Published"];
            Queued = (bool?) obj["Queued"];
            RawOnly = (bool?) obj["RawOnly"];
            SeparatorFile = (string) obj["SeparatorFile"];
            ServerName = (string) obj["ServerName"];
            Shared = (bool?) obj["Shared"];
            ShareName = (string) obj["ShareName"];
            SpoolEnabled = (bool?) obj["SpoolEnabled"];
            // Same DMTF conversion as InstallDate; a present but malformed string makes ToDateTime
            // throw, which fails construction.
            StartTime = obj["StartTime"] is string startTime ? ManagementDateTimeConverter.ToDateTime(startTime) : null;
            Status = (string) obj["Status"];
            StatusInfo = (ushort?) obj["StatusInfo"];
            SystemCreationClassName = (string) obj["SystemCreationClassName"];
            SystemName = (string) obj["SystemName"];
            TimeOfLastReset = obj["TimeOfLastReset"] is string timeOfLastReset ? ManagementDateTimeConverter.ToDateTime(timeOfLastReset) : null;
            UntilTime = obj["UntilTime"] is string untilTime ? ManagementDateTimeConverter.ToDateTime(untilTime) : null;
            VerticalResolution = (uint?) obj["VerticalResolution"];
            // The instance holds a copy taken at construction; later changes on the printer show
            // up only in a new instance built from a fresh WMI query.
            WorkOffline = (bool?) obj["WorkOffline"];

        }

        /// <summary>
        /// Attributes is a bit field kept as the raw number; no flags are decoded here.
        /// </summary>
        public uint? Attributes { get; set; }
        public ushort? Availability { get; set; }
        public string[] AvailableJobSheets { get; set; }
        public uint? AveragePagesPerMinute { get; set; }
        public ushort[] Capabilities { get; set; }
        public string[] CapabilityDescriptions { get; set; }
        public string Caption { get; set; }
        public string[] CharSetsSupported { get; set; }
        public string Comment { get; set; }
        public uint? ConfigManagerErrorCode { get; set; }
        public bool? ConfigManagerUserConfig { get; set; }
        public string CreationClassName { get; set; }
        public ushort[] CurrentCapabilities { get; set; }
        public string CurrentCharSet { get; set; }
        public ushort? CurrentLanguage { get; set; }
        public string CurrentMimeType { get; set; }
        public string CurrentNaturalLanguage { get; set; }
        public string CurrentPaperType { get; set; }
        /// <summary>
        /// Nullable so a flag WMI does not report stays distinct from false.
        /// </summary>
        public bool? Default { get; set; }
        public ushort[] DefaultCapabilities { get; set; }
        public uint? DefaultCopies { get; set; }
        public ushort? DefaultLanguage { get; set; }
        public string DefaultMimeType { get; set; }
        public uint? DefaultNumberUp { get; set; }
        public string DefaultPaperType { get; set; }
        public uint? DefaultPriority { get; set; }
        public string Description { get; set; }
        public ushort? DetectedErrorState { get; set; }
        public string DeviceID { get; set; }
        public bool? Direct { get; set; }
        public bool? DoCompleteFirst { get; set; }
        public string DriverName { get; set; }
        public bool? EnableBIDI { get; set; }
        public bool? EnableDevQueryPrint { get; set; }
        public bool? ErrorCleared { get; set; }
        public string ErrorDescription { get; set; }
        public string[] ErrorInformation { get; set; }
        public ushort? ExtendedDetectedErrorState { get; set; }
        public ushort? ExtendedPrinterStatus { get; set; }
        public bool? Hidden { get; set; }
        public uint? HorizontalResolution { get; set; }
        public DateTime? InstallDate { get; set; }
        public uint? JobCountSinceLastReset { get; set; }
        public bool? KeepPrintedJobs { get; set; }
        public ushort[] LanguagesSupported { get; set; }
        public uint? LastErrorCode { get; set; }
        public bool? Local { get; set; }
        public string Location { get; set; }
        public ushort? MarkingTechnology { get; set; }
        public uint? MaxCopies { get; set; }
        public uint? MaxNumberUp { get; set; }
        public uint? MaxSizeSupported { get; set; }
        public string[] MimeTypesSupported { get; set; }
        public string Name { get; set; }
        public string[] NaturalLanguagesSupported { get; set; }
        public bool? Network { get; set; }
        public ushort[] PaperSizesSupported { get; set; }
        public string[] PaperTypesAvailable { get; set; }
        public string Parameters { get; set; }
        public string PNPDeviceID { get; set; }
        public string PortName { get; set; }
        public ushort[] PowerManagementCapabilities { get; set; }
        public bool? PowerManagementSupported { get; set; }
        public string[] PrinterPaperNames { get; set; }
        public uint? PrinterState { get; set; }
        /// <summary>
        /// Raw numeric status; the interpreted form is available through Win32_PrinterStatus and
        /// IsAvailable.
        /// </summary>
        public ushort? PrinterStatus { get; set; }
        /// <summary>
        /// A missing PrinterStatus maps to Unknown; any present number is cast straight to
        /// PrinterStatusEnum without a range check, so a number the enum does not name gives an
        /// unnamed enum value instead of an error, and IsAvailable then reports false for it.
        /// </summary>
        public PrinterStatusEnum Win32_PrinterStatus
        {
            get { if (!PrinterStatus.HasValue){
                    return PrinterStatusEnum.Unknown;
                }
                else
                {
                    return (PrinterStatusEnum)PrinterStatus.Value;
                }
            }
        }

        /// <summary>
        /// True only for Running or one of the three power-save states; every other status counts
        /// as unavailable. For example, a null PrinterStatus gives Unknown, so IsAvailable is
        /// false.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                var status = Win32_PrinterStatus;
                return status == PrinterStatusEnum.Running || status == PrinterStatusEnum.PowerSaveUnknown ||
                       status == PrinterStatusEnum.PowerSaveLowPowerMode ||
                       status == PrinterStatusEnum.PowerSaveStandby;
            }
        }


        /// <summary>
        /// The remaining raw properties continue here after the computed status members, in the
        /// same alphabetical order as above.
        /// </summary>
        public string PrintJobDataType { get; set; }
        public string PrintProcessor { get; set; }
        public uint? Priority { get; set; }
        public bool? Published { get; set; }
        public bool? Queued { get; set; }
        public bool? RawOnly { get; set; }
        public string SeparatorFile { get; set; }
        public string ServerName { get; set; }
        public bool? Shared { get; set; }
        public string ShareName { get; set; }
        public bool? SpoolEnabled { get; set; }
        public DateTime? StartTime { get; set; }
        public string Status { get; set; }
        public ushort? StatusInfo { get; set; }
        public string SystemCreationClassName { get; set; }
        public string SystemName { get; set; }
        public DateTime? TimeOfLastReset { get; set; }
        public DateTime? UntilTime { get; set; }
        public uint? VerticalResolution { get; set; }
        public bool? WorkOffline { get; set; }

    }
}
