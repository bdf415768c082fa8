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

        public Fl(AdManager manager)
        {
            this.manager = manager;
        }

        public void A(DigaCommand command)
        {
            manager.HandleCommand(command);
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

        public FW(Fl listener, Connection connection, int retries)
        {
            this.listener = listener;
            this.connection = connection;
        }

        /// <summary>
        /// Whether a send waits for its answer.
        /// </summary>
        public void A(bool wait)
        {
            this.wait = wait;
        }

        public void A(DigaCommand command)
        {
            sending.Add(command);
            connection.Send(command.GetReport(), delegate(bool taken)
            {
                PlatformHelper.LogInfo(LogCat.DIGA, "server " + (taken ? "took" : "refused") + " the DIGA data of " + command.Player);
                sending.Remove(command);
                command.failed = !taken;
                listener.A(command);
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

        public void A(Func<bool> completion)
        {
            pending.Add(completion);
        }

        public override void FrameUpdate()
        {
            base.FrameUpdate();
            pending.RemoveAll(completion => completion());
        }
    }
}
