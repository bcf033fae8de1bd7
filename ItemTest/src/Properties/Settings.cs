namespace ItemTest.Properties
{
    /// <summary>
    /// The application's user settings.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// Shows the location algorithm control in the profile window.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("False")]
        public bool LocationAlgorithmConfigEnabled
        {
            get => (bool)this["LocationAlgorithmConfigEnabled"];
            set => this["LocationAlgorithmConfigEnabled"] = value;
        }
    }
}
