namespace ElmeZa.UI.Properties
{
    /// <summary>
    /// Resources named from code. The guide images are pack URIs of files in Resources/Images;
    /// the tray icon is embedded, and a file named IconPath beside the program replaces it.
    /// </summary>
    public static class Resources
    {
        public static string Img_Main_Guide02 => "pack://application:,,,/Resources/Images/Blank.png";
        public static string Img_Main_Guide03 => "pack://application:,,,/Resources/Images/Blank.png";
        public static string IconPath => "ElmeZa.ico";

        /// <summary>
        /// A new Icon read from the embedded Resources/Images/ElmeZa.ico on each call.
        /// </summary>
        public static System.Drawing.Icon Icon =>
            new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("ElmeZa.UI.Resources.Images.ElmeZa.ico"));
    }
}
