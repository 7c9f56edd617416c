namespace braraVia.Properties
{
    /// <summary>
    /// Name und Hauptversion des Produkts
    /// </summary>
    public static class Version
    {
        /// <summary>Produktname</summary>
        public const string Name = "StadtCAD";

        /// <summary>Hauptversion</summary>
        public const string MainRelease = "11";
    }
}
