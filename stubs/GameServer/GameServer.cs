// Stands in for the game's server, which can't be had here: it takes DIGA exposure reports over an
// in-process connection, keeps what it took, and answers whether it took them.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    public class Server
    {
        /// <summary>
        /// Seconds shown per share bucket (0 to 4), by player id and banner id, summed over every
        /// report taken.
        /// </summary>
        public readonly Dictionary<string, Dictionary<int, float[]>> Exposure = new Dictionary<string, Dictionary<int, float[]>>();

        /// <summary>
        /// A report is the player id on its first line, then "bannerId;s0;s1;s2;s3;s4" per banner.
        /// One it can't read is refused whole, and nothing of it is kept.
        /// </summary>
        public bool Take(string report)
        {
            string[] lines = report.TrimEnd('\n').Split('\n');
            if (lines.Length < 2 || lines[0].Trim().Length == 0)
                return false;
            List<KeyValuePair<int, float[]>> rows = new List<KeyValuePair<int, float[]>>();
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split(';');
                int banner;
                float[] seconds = new float[5];
                if (fields.Length != 6 || !int.TryParse(fields[0], out banner))
                    return false;
                for (int j = 0; j < 5; j++)
                {
                    if (!float.TryParse(fields[j + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds[j]) || seconds[j] < 0f)
                        return false;
                }
                rows.Add(new KeyValuePair<int, float[]>(banner, seconds));
            }
            Dictionary<int, float[]> player;
            if (!Exposure.TryGetValue(lines[0], out player))
                Exposure[lines[0]] = player = new Dictionary<int, float[]>();
            foreach (KeyValuePair<int, float[]> row in rows)
            {
                float[] total;
                if (!player.TryGetValue(row.Key, out total))
                    player[row.Key] = total = new float[5];
                for (int j = 0; j < 5; j++)
                    total[j] += row.Value[j];
            }
            return true;
        }
    }

    /// <summary>
    /// Requests wait on the line until the next Pump, which hands each to the server and calls its
    /// answer.
    /// </summary>
    public class Connection
    {
        private readonly Server server;
        private readonly Queue<KeyValuePair<string, Action<bool>>> outgoing = new Queue<KeyValuePair<string, Action<bool>>>();

        public Connection(Server server)
        {
            this.server = server;
        }

        public void Send(string report, Action<bool> answer)
        {
            outgoing.Enqueue(new KeyValuePair<string, Action<bool>>(report, answer));
        }

        public void Pump()
        {
            while (outgoing.Count > 0)
            {
                KeyValuePair<string, Action<bool>> request = outgoing.Dequeue();
                request.Value(server.Take(request.Key));
            }
        }
    }
}
