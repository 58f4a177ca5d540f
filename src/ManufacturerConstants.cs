namespace Ixmebex.KnxPanel
{
    /// <summary>
    /// Values here identify the manufacturer package and are shown in the GUI.
    /// </summary>
    static class ManufacturerConstants
    {
        /// <summary>
        /// Application version string.
        /// </summary>
        public const string Version = "0.0.1.4";

        /// <summary>
        /// The company logo file without path.
        /// The file must be in the build directory at runtime and in the Resources directory at development time.
        /// </summary>
        public const string CompanyLogo = "CALRONOR_logo.png";

        /// <summary>
        /// Will suppress errors when any of optional constants is missing.
        /// </summary>
        public const bool IgnoreMissingExtensionInfo = true;

        /// <summary>
        /// Used inside IXMEBEX's too.
        /// </summary>
        public const string CompanyName = "CALRONOR GmbH";

        /// <summary>
        /// Used for the ETS GUI.
        /// </summary>
        public const string AppCompanyName = "CALRONOR GmbH";

        /// <summary>
        /// Name of the directory to write Debug Logs to. Optional.
        /// </summary>
        public const string ManufacturerDirectory = @"CALRONOR\kiq";

        /// <summary>
        /// Extension of the installation package including dot eg. .zip
        /// </summary>
        public const string FileExtension = ".etskiq";

        /// <summary>
        /// The KNX manufacturer id of the manufacturer this application is build for.
        /// </summary>
        public const ushort KnxManufacturerId = 525;

        /// <summary>
        /// Copyright displayed in IXMEBEX.
        /// </summary>
        public const string Copyright = @"Copyright © CALRONOR GmbH 2022";

        /// <summary>
        /// Name of this application.  Shown in GUI.
        /// </summary>
        public const string AppName = @"KNX IQ IXMEBEX";

        /// <summary>
        /// Application ID.  From ETS Solutions Portal.
        /// </summary>
        public const string AppId = @"YOUR-APP-ID";

        //Assembly title
        public const string AssemblyTitle = @"KNX_IQ_IXMEBEX";
    }

}
