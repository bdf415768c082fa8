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

        public class ER
        {
        }
    }
}
