/*
 * Connects the client to the server's two push channels and routes what arrives on them. Start
 * initializes every panel logic, then opens two TCP connections and gives each its own background
 * listener thread. The port battle listener moves text messages into PortBattleGridLogic.data
 * under that class's mutex. The async updates listener parses each JSON message and hands it to
 * the panel logic its type number selects. Update sends a ping at most once per elapsed whole
 * second, and OnDestroy closes both clients so the listeners stop.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class BackgroundLogic : MonoBehaviour
{
    /// <summary>
    /// Wire values of the async update type. A member without a value follows the one before it, so
    /// GalaxyPanelLogicUpdate is 2, ShipUpgradesLogicUpdate through ShipDesignerLogicUpdate are 5
    /// to 8, and FabricationPanelLogicUpdate is 11.
    /// </summary>
    public enum AsyncUpdatesEnum : ushort
    {
        GroundBaseLogicUpdate = 0,
        PortBaseLogicUpdate = 1,
        GalaxyPanelLogicUpdate,
        AssemblyLineLogicUpdate = 4,
        ShipUpgradesLogicUpdate,
        EquipmentUpgradesLogicUpdate,
        KnowledgeUpgradesLogicUpdate,
        ShipDesignerLogicUpdate,
        InventoryLogicUpdate = 10,
        FabricationPanelLogicUpdate,
        UserInformation = 100,
        Chat = 200,
    }

    public enum PortBaseAsyncUpdatesEnum : ushort
    {
        NewBuilding = 0,
        NewFleet,
        NewMission,
        PreviousFleet
    }

    public GroundBaseLogic m_groundBaseLogic;
    public GridPanelLogic m_portBaseLogic;
    public GalaxyPanelLogic m_galaxyPanelLogic;
    public AssemblyLinePanelLogic m_assemblyLineLogic;
    public ShipUpgradesLogic m_shipUpgradesLogic;
    public EquipmentUpgradesLogic m_equipmentUpgradesLogic;
    public KnowledgeUpgradesLogic m_knowledgeUpgradesLogic;
    public ShipDesignerLogic m_shipDesignerLogic;
    public InventoryLogic m_inventoryLogic;
    public FabricationPanelLogic m_fabricationPanelLogic;
    public UserInformationLogic m_userInformationLogic;
    public ChatLogic m_chatLogic;

    /// <summary>
    /// Set when the component is constructed, so the first ping goes out once the Unix second has
    /// moved past this value.
    /// </summary>
    long m_previousPingTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    // Start is called before the first frame update
    void Start()
    {
        // Every panel is initialized before either listener thread starts, so no update can reach
        // a panel that has not been initialized.
        m_groundBaseLogic.Initialize();
        m_portBaseLogic.Initialize();
        m_galaxyPanelLogic.Initialize();
        m_assemblyLineLogic.Initialize();
        m_shipUpgradesLogic.Initialize();
        m_equipmentUpgradesLogic.Initialize();
        m_knowledgeUpgradesLogic.Initialize();
        m_shipDesignerLogic.Initialize();
        m_inventoryLogic.Initialize();
        m_fabricationPanelLogic.Initialize();
        m_userInformationLogic.Initialize();
        m_chatLogic.Initialize();

        // The TcpClient constructor connects at once, so Start blocks until the server answers. A
        // failed connection throws here and skips every step after it.
        NetworkingLogic.m_portBattleClient = new TcpClient(NetworkingLogic.m_serverAddress, 5002);
        NetworkingLogic.m_portBattleStream = NetworkingLogic.m_portBattleClient.GetStream();
        // The listener loops run until their connection closes, so each one gets a dedicated
        // background thread rather than running on Unity's main thread.
        Thread portBattleThread = new Thread(() =>
        {
            PortBattleTCPListener();
        });
        // A background thread does not keep the process alive, so a listener still blocked on a
        // read cannot hold up shutdown.
        portBattleThread.IsBackground = true;
        portBattleThread.Start();

        NetworkingLogic.m_asyncUpdatesClient = new TcpClient(NetworkingLogic.m_serverAddress, 5003);
        NetworkingLogic.m_asyncUpdatesStream = NetworkingLogic.m_asyncUpdatesClient.GetStream();
        Thread asyncUpdatesThread = new Thread(() =>
        {
            AsyncUpdatesTCPListener();
        });
        asyncUpdatesThread.IsBackground = true;
        asyncUpdatesThread.Start();
    }

    // Closing the connections ends the listener threads.
    void OnDestroy()
    {
        // The ?. skips a client that Start never created, for example when the first connection
        // threw.
        NetworkingLogic.m_portBattleClient?.Close();
        NetworkingLogic.m_asyncUpdatesClient?.Close();
    }

    // Update is called once per frame
    void Update()
    {
        long currentTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Timestamps are whole seconds, so this is true once per change of second. With previous
        // 100 and current 101 one ping is sent, and further frames within second 101 send none.
        if (currentTime - m_previousPingTime > 0)
        {
            NetworkingLogic.SendPing();
            m_previousPingTime = currentTime;
        }
    }

    public void PortBattleTCPListener()
    {
        // Holds messages that have been read but not yet handed over. They carry across loop
        // passes whenever the mutex cannot be taken.
        List<string> receivedData = new List<string>();
        while (true)
        {
            Debug.Log("listening for data...");
            var port_battle_data = NetworkingLogic.ReadPortBattleTCPData();
            Debug.Log("got some data...");
            foreach (var single_port_battle_data in port_battle_data)
            {
                // Ping messages only keep the connection alive and never reach the grid.
                if (single_port_battle_data == "ping")
                {
                    continue;
                }
                else
                {
                    receivedData.Add(single_port_battle_data);
                }
            }
            // Waits up to 100 ms for the grid's mutex. On a timeout the messages stay in
            // receivedData and go out in their original order after the next read.
            if (PortBattleGridLogic.m_portBattleMutex.WaitOne(100))
            {
                while (receivedData.Count > 0)
                {
                    // Always takes the front item, so messages reach the grid in the order they
                    // arrived.
                    PortBattleGridLogic.data.Add(receivedData[0]);
                    receivedData.RemoveAt(0);
                }
                PortBattleGridLogic.m_portBattleMutex.ReleaseMutex();
            }
            // Nothing read means the connection has closed; the listener ends once it has passed
            // on what it holds.
            if (port_battle_data.Count == 0 && receivedData.Count == 0)
                break;
        }
    }

    public void AsyncUpdatesTCPListener()
    {
        while (true)
        {
            Debug.Log("listening for data...");
            var async_update_messages = NetworkingLogic.TryReadAsyncUpdatesData();
            Debug.Log("got some data...");
            // Nothing read means the connection has closed, and the listener ends.
            if (async_update_messages.Count == 0)
                break;
            foreach (var async_update_message in async_update_messages)
            {
                Dictionary<string, object> async_update_data = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(async_update_message);
                // async_update_type must be a JSON number. The value is serialized back to text
                // and parsed, so 5 becomes "5" and then ShipUpgradesLogicUpdate.
                AsyncUpdatesEnum update_key = (AsyncUpdatesEnum)(ushort)int.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(async_update_data["async_update_type"]));
                // These calls run on the listener thread, not on Unity's main thread. Galaxy
                // panel, knowledge upgrade, ship designer and fabrication panel types have no case
                // here, so they are dropped along with any unknown number.
                switch (update_key)
                {
                    case AsyncUpdatesEnum.GroundBaseLogicUpdate:
                        {
                            m_groundBaseLogic.AddAsyncUpdate(async_update_data);
                            break;
                        }
                    case AsyncUpdatesEnum.PortBaseLogicUpdate:
                        {
                            m_portBaseLogic.AddAsyncUpdate(async_update_data);
                            break;
                        }
                    case AsyncUpdatesEnum.AssemblyLineLogicUpdate:
                        {
                            m_assemblyLineLogic.AddAsyncUpdate(async_update_data);
                            break;
                        }
                    case AsyncUpdatesEnum.ShipUpgradesLogicUpdate:
                        {
                            // Ship and equipment upgrades also go to the ship designer. The flag
                            // is true for ship upgrades and false for equipment upgrades.
                            m_shipDesignerLogic.AddAsyncUpdate(async_update_data, true);
                            m_shipUpgradesLogic.AddAsyncUpdate(async_update_data);
                            break;
                        }
                    case AsyncUpdatesEnum.EquipmentUpgradesLogicUpdate:
                        {
                            m_shipDesignerLogic.AddAsyncUpdate(async_update_data, false);
                            m_equipmentUpgradesLogic.AddAsyncUpdate(async_update_data);
                            break;
                        }
                    case AsyncUpdatesEnum.InventoryLogicUpdate:
                        {
                            m_inventoryLogic.AddAsyncUpdate(async_update_data);
                            break;
                        }
                    case AsyncUpdatesEnum.UserInformation:
                        {
                            m_userInformationLogic.AddAsyncUpdate(async_update_data);
                            break;
                        }
                    case AsyncUpdatesEnum.Chat:
                        {
                            m_chatLogic.AddAsyncUpdate(async_update_data);
                            break;
                        }
                    default:
                        break;
                }
            }
        }
    }
}
