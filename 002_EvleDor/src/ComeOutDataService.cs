namespace EvleDor
{
    /// <summary>
    /// The app's data service; its public addresses are shown and opened by the pages.
    /// </summary>
    public class ComeOutDataService
    {
        public const string BlogAddress = "https://www.smartkitchen.example/blog";
        public const string MailTo = "support@smartkitchen.example";
        public const string WebsiteMinerex = "https://www.minerex.example";
        public const string WebsiteIxtanor = "https://www.ixtanor.example";
    }
}
