/*
 * Receives ship and equipment unlock updates into two queues guarded by a mutex and applies them
 * on Unity's frame loop. AddAsyncUpdate enqueues an item and raises a ready flag. Update calls
 * PerformAsyncUpdate while the flag is set, and each call dequeues at most one item per queue and
 * forwards its fields to the ship or addition panel. Initialize must run first, because it creates
 * the mutex and queues and initializes the design and panel components.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Unity;
using UnityEngine;
using Newtonsoft.Json;

public class ShipDesignerLogic : MonoBehaviour
{

    /// <summary>
    /// Guards both queues and the ready flag between AddAsyncUpdate callers and PerformAsyncUpdate.
    /// A Mutex must be released by the thread that acquired it, and each method here acquires and
    /// releases it within the same call.
    /// </summary>
    private Mutex m_shipDesignerMutex;
    private Queue<Dictionary<string, object>> m_shipAsyncUpdatesQueue;
    private Queue<Dictionary<string, object>> m_equipmentAsyncUpdatesQueue;
    private bool m_readyForAsyncUpdate;

    public DesignLogic m_designLogic;
    public AdditionPanelLogic m_additionPanelLogic;
    public ShipPanelLogic m_shipPanelLogic;

    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {

        // The flag is read without the mutex. PerformAsyncUpdate rechecks the queue counts while
        // holding it, so a call that finds both queues empty changes nothing.
        if (m_readyForAsyncUpdate)
        {
            PerformAsyncUpdate();
        }
    }

    public void Initialize()
    {

        m_shipDesignerMutex = new Mutex();
        m_shipAsyncUpdatesQueue = new Queue<Dictionary<string, object>>();
        m_equipmentAsyncUpdatesQueue = new Queue<Dictionary<string, object>>();
        m_readyForAsyncUpdate = false;

        m_designLogic.Initialize();
        m_additionPanelLogic.Initialize();
        m_shipPanelLogic.Initialize();
    }

    public void AddAsyncUpdate(Dictionary<string, object> updatesDictionary, bool isShipUpdate)
    {

        if (!m_shipDesignerMutex.WaitOne())
        {
            return;
        }

        // True sends the item to the ship queue, which ShipUpgradesAsyncUpdate reads; false sends
        // it to the equipment queue.
        if (isShipUpdate)
        {
            m_shipAsyncUpdatesQueue.Enqueue(updatesDictionary);
        }

        else
        {
            m_equipmentAsyncUpdatesQueue.Enqueue(updatesDictionary);
        }

        m_readyForAsyncUpdate = true;

        m_shipDesignerMutex.ReleaseMutex();

    }

    private void PerformAsyncUpdate()
    {

        if (!m_shipDesignerMutex.WaitOne())
        {
            return;
        }

        try
        {
            // At most one item per queue is applied a frame; the flag stays set while items are left
            // over, so Update drains them over the next frames.
            m_readyForAsyncUpdate = m_shipAsyncUpdatesQueue.Count > 1 || m_equipmentAsyncUpdatesQueue.Count > 1;

            // Counts are checked before dequeuing. With two ship items and no equipment items, the
            // flag stays true. The next frame sees 1 > 1 as false, clears the flag, and still
            // applies the last item.
            if (m_shipAsyncUpdatesQueue.Count > 0)
            {
                Dictionary<string, object> shipUpdatesDictionary = m_shipAsyncUpdatesQueue.Dequeue();
                ShipUpgradesAsyncUpdate(shipUpdatesDictionary);
            }

            if (m_equipmentAsyncUpdatesQueue.Count > 0)
            {
                Dictionary<string, object> equipmentUpdatesDictionary = m_equipmentAsyncUpdatesQueue.Dequeue();
                EquipmentUpgradesAsyncUpdate(equipmentUpdatesDictionary);
            }
        }
        finally
        {
            m_shipDesignerMutex.ReleaseMutex();
        }
    }

    private void ShipUpgradesAsyncUpdate(Dictionary<string, object> updatesDictionary)
    {
        // Round-trips through JSON to turn the nested object into string fields. Missing keys or
        // non-numeric values throw; PerformAsyncUpdate releases the mutex all the same.
        Dictionary<string, string> shipToRemoveData = JsonConvert.DeserializeObject<Dictionary<string, string>>( 
            JsonConvert.SerializeObject(updatesDictionary["ship_to_remove_dict"])
        );

        // ship_class arrives as a number and is cast to ShipClass without a range check.
        ShipLogic.ShipClass shipClass = (ShipLogic.ShipClass) int.Parse(shipToRemoveData["ship_class"]);   
        string shipKey = shipToRemoveData["ship_key"];
        
        m_shipPanelLogic.EnableShipTech(shipClass, shipKey);
    }

    private void EquipmentUpgradesAsyncUpdate(Dictionary<string, object> updatesDictionary)
    {
        Dictionary<string, string> equipmentToRemoveData = JsonConvert.DeserializeObject<Dictionary<string, string>>( 
            JsonConvert.SerializeObject(updatesDictionary["equipment_to_remove_dict"])
        );


        AdditionPanelLogic.AdditionType additionClass = (AdditionPanelLogic.AdditionType) int.Parse(equipmentToRemoveData["addition_class"]);   
        int additionSubclass = int.Parse(equipmentToRemoveData["addition_subclass"]);
        // addition_id is passed on as text rather than parsed, whereas ShipLogic parses its
        // addition_id as an integer.
        string additionKey = equipmentToRemoveData["addition_id"];
        
        m_additionPanelLogic.EnableEquipmentTech(additionClass, additionSubclass, additionKey);
    }
}
