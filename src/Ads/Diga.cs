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

        internal static List<XmlDigaEntry> Copy(IEnumerable<XmlDigaEntry> entries)
        {
            return entries.Select(entry => new XmlDigaEntry { BannerId = entry.BannerId, Seconds = (float[])entry.Seconds.Clone() }).ToList();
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
        public void A(AdSlotBase slot)
        {
            if (slot.Exposure.All(seconds => seconds == 0f))
                return;
            XmlDigaEntry entry = Entries.FirstOrDefault(e => e.BannerId == slot.AdGroup.BannerId);
            if (entry == null)
            {
                entry = new XmlDigaEntry { BannerId = slot.AdGroup.BannerId };
                Entries.Add(entry);
            }
            for (int i = 0; i < entry.Seconds.Length; i++)
            {
                entry.Seconds[i] += slot.Exposure[i];
            }
            slot.A();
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
        public void A(string id, bool isProfile)
        {
            player = id;
            fromProfile = isProfile;
            if (players.TryGetValue(id, out data))
                return;
            data = new DigaData();
            XmlProfile profile = State.GetState<Eq>().b();
            if (isProfile && profile != null)
                data.Entries = XmlDigaEntry.Copy(profile.Diga);
            players.Add(id, data);
        }

        public void A()
        {
            data.Entries.Clear();
        }

        /// <summary>
        /// Takes every slot's live data into the stored data and builds the command that sends it,
        /// or null when there is none.
        /// </summary>
        public DigaCommand A(AdManager manager)
        {
            foreach (AdSlotBase slot in manager.Slots)
            {
                data.A(slot);
            }
            if (data.Entries.Count == 0)
                return null;
            return new DigaCommand(manager, player, XmlDigaEntry.Copy(data.Entries));
        }

        /// <summary>
        /// Writes the stored data into the current profile when the store is the profile's.
        /// </summary>
        public void b()
        {
            XmlProfile profile = State.GetState<Eq>().b();
            if (fromProfile && profile != null)
                profile.Diga = XmlDigaEntry.Copy(data.Entries);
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

        public DigaCommand(State state, string player, List<XmlDigaEntry> entries) : base(state, "DigaCommand")
        {
            Player = player;
            Entries = entries;
        }

        /// <summary>
        /// What the server takes: the player id, then "bannerId;s0;s1;s2;s3;s4" per banner.
        /// </summary>
        public string GetReport()
        {
            StringBuilder report = new StringBuilder(Player).Append('\n');
            foreach (XmlDigaEntry entry in Entries)
            {
                report.Append(entry.BannerId);
                foreach (float seconds in entry.Seconds)
                {
                    report.Append(';').Append(seconds.ToString("R", CultureInfo.InvariantCulture));
                }
                report.Append('\n');
            }
            return report.ToString();
        }
    }
}
