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
                    string[] k = line.Split(' ');
                    int l;
                    if (!line.StartsWith("#") && k.Length == 2 && int.TryParse(k[1], out l))
                        banners[k[0]] = l;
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
        public int A(int k, bool l)
        {
            int m;
            if (banners.TryGetValue(k.ToString(), out m) || (!l && banners.TryGetValue("*", out m)))
                return m;
            return 0;
        }
    }
}
