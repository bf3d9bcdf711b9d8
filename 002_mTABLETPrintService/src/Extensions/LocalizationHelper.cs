/*
 * Turns short resource keys into localized text through WPFLocalizeExtension. All lookups go
 * through Localization.Get, which prefixes the key with a fixed assembly and dictionary name. The
 * nested Strings classes expose named properties for the keys the application uses.
 */
using WPFLocalizeExtension.Extensions;

namespace mTABLET_Print_Service.Extensions
{
    public static class LocalizationHelper
    {
        public static string Localize(this string input)
        {
            return Localization.Get(input);
        }

        #region Localization
        public static class Localization
        {
            public static string Get(string key)
            {
                string result;
                // The full key follows the library's "Assembly:Dictionary:Key" form, so
                // "SetUnsavedChanges" is looked up as "mTABLET Print
                // Service:Strings:SetUnsavedChanges".
                new LocExtension("mTABLET Print Service:Strings:" + key).ResolveLocalizedValue(out result);
                return result;
            }
        }
        #endregion

        #region Strings
        public static class Strings
        {
            public static class Settings
            {
                /// <summary>
                /// These are expression-bodied properties, so each read resolves the key again and
                /// nothing is cached.
                /// </summary>
                public static string UnsavedChanges => "SetUnsavedChanges".Localize();
            }
            public static class Titles
            {
                public static string SettingsSaved => "TitleSettingsSaved".Localize();
                public static string UnsavedChanges => "TitleUnsavedChanges".Localize();
                public static string FirstTimeRun => "TitleFirstTimeRun".Localize();
                public static string ApplicationMinimized => "TitleApplicationMinimized".Localize();
            }
            public static class Info
            {
                public static string SettingsSaved => "InfoSettingsSaved".Localize();
                public static string FirstTimeRun => "InfoFirstTimeRun".Localize();
                public static string ApplicationMinimized => "InfoApplicationMinimized".Localize();
            }
        }
        #endregion
    }
}
