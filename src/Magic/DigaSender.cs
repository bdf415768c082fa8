namespace Magic
{
    using Ads;
    using GameServer;
    using Support;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Hands each finished DIGA command back to the AdManager.
    /// </summary>
    public class Fl
    {
        private readonly AdManager manager;

        public Fl(AdManager k)
        {
            manager = k;
        }

        public void A(DigaCommand k)
        {
            manager.HandleCommand(k);
        }
    }

    /// <summary>
    /// Sends DIGA commands over the connection to the game server. An answer comes when the
    /// connection is pumped.
    /// </summary>
    public class FW
    {
        private readonly Fl listener;
        private readonly Connection connection;
        private bool wait = true;
        private readonly List<DigaCommand> sending = new List<DigaCommand>();

        public FW(Fl k, Connection l, int m)
        {
            listener = k;
            connection = l;
        }

        /// <summary>
        /// Whether a send waits for its answer.
        /// </summary>
        public void A(bool k)
        {
            wait = k;
        }

        public void A(DigaCommand k)
        {
            sending.Add(k);
            connection.Send(k.GetReport(), delegate(bool l)
            {
                PlatformHelper.LogInfo(LogCat.DIGA, "server " + (l ? "took" : "refused") + " the DIGA data of " + k.Player);
                sending.Remove(k);
                k.failed = !l;
                listener.A(k);
            });
            if (wait)
                a();
        }

        /// <summary>
        /// Takes the answers that are on the line now.
        /// </summary>
        public void a()
        {
            connection.Pump();
        }

        /// <summary>
        /// What completes the sends still under way; it is true once none is left.
        /// </summary>
        public Func<bool> d()
        {
            return delegate
            {
                a();
                return sending.Count == 0;
            };
        }
    }

    /// <summary>
    /// Completes the sends that a DIGA sender handed over.
    /// </summary>
    public class Fx : State
    {
        private readonly List<Func<bool>> pending = new List<Func<bool>>();

        public void A(Func<bool> k)
        {
            pending.Add(k);
        }

        public override void FrameUpdate()
        {
            base.FrameUpdate();
            pending.RemoveAll(k => k());
        }
    }
}
