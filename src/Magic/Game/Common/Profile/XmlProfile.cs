/*
 * Holds a player's profile for XML: the default-profile flag, the nickname and the DIGA entries
 * under Banner elements, which DigaTests see written to and emptied from the profile file.
 */
namespace Magic.Game.Common.Profile
{
    using Ads;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlType("Profile")]
    public class XmlProfile
    {
        [XmlAttribute]
        public bool IsDefaultProfile;
        public XmlPlayer Player = new XmlPlayer();
        /// <summary>
        /// The DIGA data kept for the player.
        /// </summary>
        [XmlArray, XmlArrayItem("Banner")]
        public List<XmlDigaEntry> Diga = new List<XmlDigaEntry>();
    }

    [XmlType("Player")]
    public class XmlPlayer
    {
        [XmlAttribute]
        public string Nickname;
    }
}
