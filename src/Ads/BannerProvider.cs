namespace Ads
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The banners sold for the ad groups, from the data shipped with the game (Banners.txt).
    /// </summary>
    public class BannerProvider
    {
        private readonly Dictionary<string, int> banners = new Dictionary<string, int>();

        public BannerProvider()
        {
            using (StreamReader reader = new StreamReader(typeof(BannerProvider).Assembly.GetManifestResourceStream("Banners.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ');
                    int bannerId;
                    if (!line.StartsWith("#") && parts.Length == 2 && int.TryParse(parts[1], out bannerId))
                        banners[parts[0]] = bannerId;
                }
            }
        }

        /// <summary>
        /// Whether any banner is available.
        /// </summary>
        public bool A()
        {
            return banners.Count > 0;
        }

        /// <summary>
        /// The banner for the ad group, 0 when none. A group that can't be removed falls back to
        /// banner "*".
        /// </summary>
        public int A(int groupId, bool removeable)
        {
            int bannerId;
            if (banners.TryGetValue(groupId.ToString(), out bannerId) || (!removeable && banners.TryGetValue("*", out bannerId)))
                return bannerId;
            return 0;
        }
    }
}
