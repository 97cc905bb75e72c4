namespace JALRIVIO.JPEGMini.Common
{
    /// <summary>
    /// Names this tool: the product name picks the log file, the statistics folder and file, and
    /// the older settings folder to import from.
    /// </summary>
    public static class ProductInfo
    {
        public static string ProductName => "JPEGminiTool";

        public static System.Version CurrentVersion => typeof(ProductInfo).Assembly.GetName().Version;
    }
}
