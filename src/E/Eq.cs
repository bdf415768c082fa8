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
        public void A(string nickname)
        {
            Profile = XmlTools.LoadXml<XmlProfile>(a(nickname), false) ?? new XmlProfile { Player = new XmlPlayer { Nickname = nickname } };
            ControlNode.SendNotification(new ER(), true);
        }

        /// <summary>
        /// Where a player's profile is saved.
        /// </summary>
        public static string a(string nickname)
        {
            return "Profiles/" + nickname + ".xml";
        }

        public class ER
        {
        }
    }
}
