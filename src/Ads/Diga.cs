namespace Ads
{
    using Core;
    using E;
    using Magic.Game.Common.Profile;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// One banner's DIGA data: the seconds it was shown in each share bucket (0 to 4).
    /// </summary>
    [XmlType("DigaEntry")]
    public class XmlDigaEntry
    {
        [XmlAttribute]
        public int BannerId;
        [XmlArray, XmlArrayItem("S")]
        public float[] Seconds = new float[5];

        internal static List<XmlDigaEntry> Copy(IEnumerable<XmlDigaEntry> k)
        {
            return k.Select(l => new XmlDigaEntry { BannerId = l.BannerId, Seconds = (float[])l.Seconds.Clone() }).ToList();
        }
    }

    /// <summary>
    /// A player's stored DIGA data.
    /// </summary>
    public class DigaData
    {
        public List<XmlDigaEntry> Entries = new List<XmlDigaEntry>();

        /// <summary>
        /// Takes the slot's live data into the stored data, under the slot's banner, and clears it on
        /// the slot.
        /// </summary>
        public void A(AdSlotBase k)
        {
            if (k.Exposure.All(l => l == 0f))
                return;
            XmlDigaEntry m = Entries.FirstOrDefault(l => l.BannerId == k.AdGroup.BannerId);
            if (m == null)
            {
                m = new XmlDigaEntry { BannerId = k.AdGroup.BannerId };
                Entries.Add(m);
            }
            for (int n = 0; n < m.Seconds.Length; n++)
            {
                m.Seconds[n] += k.Exposure[n];
            }
            k.A();
        }
    }

    /// <summary>
    /// AdManager's DIGA data, kept per player: the profile's nickname, or the device's id when there
    /// is no profile.
    /// </summary>
    public class DigaStore
    {
        private readonly Dictionary<string, DigaData> players = new Dictionary<string, DigaData>();
        private string player;
        private bool fromProfile;
        private DigaData data;

        /// <summary>
        /// Switches to the player's data; the first switch to a profile's player reads the data the
        /// profile holds.
        /// </summary>
        public void A(string k, bool l)
        {
            player = k;
            fromProfile = l;
            if (players.TryGetValue(k, out data))
                return;
            data = new DigaData();
            XmlProfile m = State.GetState<Eq>().b();
            if (l && m != null)
                data.Entries = XmlDigaEntry.Copy(m.Diga);
            players.Add(k, data);
        }

        public void A()
        {
            data.Entries.Clear();
        }

        /// <summary>
        /// Takes every slot's live data into the stored data and builds the command that sends it,
        /// or null when there is none.
        /// </summary>
        public DigaCommand A(AdManager k)
        {
            foreach (AdSlotBase l in k.Slots)
            {
                data.A(l);
            }
            if (data.Entries.Count == 0)
                return null;
            return new DigaCommand(k, player, XmlDigaEntry.Copy(data.Entries));
        }

        /// <summary>
        /// Writes the stored data into the current profile when the store is the profile's.
        /// </summary>
        public void b()
        {
            XmlProfile k = State.GetState<Eq>().b();
            if (fromProfile && k != null)
                k.Diga = XmlDigaEntry.Copy(data.Entries);
        }

        public DigaData a()
        {
            return data;
        }
    }

    public class DigaCommand : ComponentBase
    {
        public readonly string Player;
        public readonly List<XmlDigaEntry> Entries;

        public DigaCommand(State k, string l, List<XmlDigaEntry> m) : base(k, "DigaCommand")
        {
            Player = l;
            Entries = m;
        }

        /// <summary>
        /// What the server takes: the player id, then "bannerId;s0;s1;s2;s3;s4" per banner.
        /// </summary>
        public string GetReport()
        {
            StringBuilder k = new StringBuilder(Player).Append('\n');
            foreach (XmlDigaEntry l in Entries)
            {
                k.Append(l.BannerId);
                foreach (float m in l.Seconds)
                {
                    k.Append(';').Append(m.ToString("R", CultureInfo.InvariantCulture));
                }
                k.Append('\n');
            }
            return k.ToString();
        }
    }
}
