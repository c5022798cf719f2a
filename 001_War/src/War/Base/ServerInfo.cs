/*
 * Holds the server list in one shared Instance, as TCP and UDP address entries keyed by server id.
 * Adding an entry whose id is already present replaces the old one, and Clear empties both maps
 * before a new list is read.
 */
using System.Collections.Generic;

namespace War.Base
{
    public class ServerAddress
    {
        public int id;
        public string name;
        public bool isNew;
        public bool repaired;
        public int region;
        public List<string> ipPorts;
        /// <summary>
        /// Only AddTcpIpPort sets this; UDP entries leave it null.
        /// </summary>
        public List<string> realIpPorts;
    }

    // The game servers read from the server list: TCP and UDP addresses by server id.
    public class ServerInfo
    {
        public static readonly ServerInfo Instance = new ServerInfo();
        public readonly Dictionary<int, ServerAddress> tcp = new Dictionary<int, ServerAddress>();
        public readonly Dictionary<int, ServerAddress> udp = new Dictionary<int, ServerAddress>();

        public void Clear()
        {
            tcp.Clear();
            udp.Clear();
        }

        /// <summary>
        /// Only TCP entries count; a list holding UDP servers alone is not valid.
        /// </summary>
        public bool IsValid()
        {
            return tcp.Count > 0;
        }

        public void AddTcpIpPort(List<string> list, List<string> realList, int id, string name, bool isNew, bool repaired, int region)
        {
            // The caller's lists are stored as given, so later changes to them show in this entry.
            tcp[id] = new ServerAddress { id = id, name = name, isNew = isNew, repaired = repaired, region = region, ipPorts = list, realIpPorts = realList };
        }

        public void AddUdpIpPort(List<string> list, int id, string name, bool isNew, bool repaired, int region)
        {
            udp[id] = new ServerAddress { id = id, name = name, isNew = isNew, repaired = repaired, region = region, ipPorts = list };
        }
    }
}
