using SGSdk;
using SGServer;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>A world with the SG SDK stand-in installed and the game's server hosts sent to a server stand-in, as the Player joins them.</summary>
    public abstract class SdkWorld : World
    {
        protected readonly AndroidSdk m_Sdk = new AndroidSdk();
        protected readonly GameServer m_Server = new GameServer();

        protected SdkWorld()
        {
            // Every host the game contacts is sent to m_Server.
            m_Sdk.Install();
            foreach (string host in GameServer.Hosts)
            {
                WWW.HostMap[host] = m_Server.Address;
            }
        }

        public override void Dispose()
        {
            // The shared HostMap is cleared before the server closes, so no later test reaches a
            // closed address.
            foreach (string host in GameServer.Hosts)
            {
                WWW.HostMap.Remove(host);
            }
            m_Server.Dispose();
            base.Dispose();
        }
    }
}
