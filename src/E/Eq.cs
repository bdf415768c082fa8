namespace E
{
    using Magic.Game.Common.Profile;

    /// <summary>
    /// Holds the current profile; ER is sent when it changes.
    /// </summary>
    public class Eq : State
    {
        public XmlProfile Profile;

        public XmlProfile b()
        {
            return Profile;
        }

        /// <summary>
        /// Makes the player's saved profile the current one, or a new profile with that nickname
        /// when none is saved.
        /// </summary>
        public void A(string k)
        {
            Profile = XmlTools.LoadXml<XmlProfile>(a(k), false) ?? new XmlProfile { Player = new XmlPlayer { Nickname = k } };
            ControlNode.SendNotification(new ER(), true);
        }

        /// <summary>
        /// Where a player's profile is saved.
        /// </summary>
        public static string a(string k)
        {
            return "Profiles/" + k + ".xml";
        }

        public class ER
        {
        }
    }
}
