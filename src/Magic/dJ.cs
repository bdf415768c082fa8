namespace Magic
{
    using E;
    using GameServer;
    using Magic.Game.Common.Profile;
    using Support;

    /// <summary>
    /// The connection to the game server, pumped every frame, and the running edition.
    /// </summary>
    public class dJ : State
    {
        public Connection Connection;
        public Edition Vy = new Edition();

        public Connection d()
        {
            return Connection;
        }

        public override void FrameUpdate()
        {
            base.FrameUpdate();
            if (Connection != null)
                Connection.Pump();
        }

        public class Edition
        {
            public string Id;
        }
    }

    /// <summary>
    /// Saves the current profile to Profiles/&lt;nickname&gt;.xml.
    /// </summary>
    public class ee : State
    {
        public void d()
        {
            XmlProfile profile = State.GetState<Eq>().b();
            if (profile == null)
                return;
            string path = Eq.a(profile.Player.Nickname);
            XmlTools.SaveXml(path, profile);
            PlatformHelper.LogInfo("profile saved to " + path);
        }
    }
}
