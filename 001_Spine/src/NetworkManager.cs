/*
 * Provides a minimal lobby on Unity's legacy networking. An immediate-mode menu lets a player host
 * a game, which is registered with the master server under a fixed game type, or fetch the hosts
 * registered under that type and join one. The host list arrives asynchronously through
 * OnMasterServerEvent and is drawn on later OnGUI passes. The server, once initialized, and each
 * client, once connected, spawn the player prefab over the network at the origin.
 */
using UnityEngine;

public class NetworkManager : MonoBehaviour
{
    public GameObject _playerPrefab;

    private const string TypeName = "Greedy Guns";
    private const string GameName = "Da Room!";
    
    private HostData[] mHostList;

    public int MaxPlayers = 4;

    private void startServer()
    {
        // The port is fixed at 25000, and NAT punchthrough is requested only when the machine has
        // no public address. Registering under TypeName is what lets other machines find this game
        // through refreshHostList.
        Network.InitializeServer(MaxPlayers, 25000, !Network.HavePublicAddress());
        MasterServer.RegisterHost(TypeName, GameName);
    }

    private void refreshHostList()
    {
        MasterServer.RequestHostList(TypeName);
    }

    private void joinServer(HostData hostData)
    {
        Network.Connect(hostData);
    }

    private void spawnPlayer()
    {
        Network.Instantiate(_playerPrefab, Vector3.zero, Quaternion.identity, 0);
    }

    private void OnGUI()
    {
        float w = 100.0f;
        float h = 25.0f;

        // The menu shows only while this peer is neither hosting nor connected. Host buttons form
        // a column at x = 250, each 27.5 units below the previous one; the third host (i = 2) sits
        // at y = 25 + 55 = 80.
        if (!Network.isClient && !Network.isServer)
        {
            if (GUI.Button(new Rect(w, h, w, h), "Start Server"))
            {
                startServer();
            }

            if (GUI.Button(new Rect(w, h * 2.5f, w, h), "Refresh Hosts"))
            {
                refreshHostList();
            }

            if (mHostList != null)
            {
                for (int i = 0; i < mHostList.Length; i++)
                {
                    if (GUI.Button(new Rect(w * 2.5f, h + h * 1.1f * i, w, h), mHostList[i].gameName))
                    {
                        joinServer(mHostList[i]);
                    }
                }
            }
        }
    }

	private void OnServerInitialized()
	{
		spawnPlayer();
	}

	private void OnConnectedToServer()
	{
		spawnPlayer();
	}

	private void OnMasterServerEvent(MasterServerEvent msEvent)
	{
		if (msEvent == MasterServerEvent.HostListReceived)
		{
			// RequestHostList only starts the query; the list is stored here when it arrives and
			// is drawn from the next OnGUI pass on.
			mHostList = MasterServer.PollHostList();
		}
	}
}
