/*
 * Shows the player's resource totals and production rates. On Start it makes two server requests
 * through NetworkingLogic, each carrying the stored token. A "-1" reply leaves that group of texts
 * unchanged; any other reply is read as JSON string pairs and written straight into the Text
 * fields. UpdateResourcesNoTCPCall refreshes the totals from JSON the caller already has, without
 * a request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ResourcesLogic : MonoBehaviour
{
    public Text m_oreText;
    public Text m_darkMatterText;
    public Text m_preniumText;
    public Text m_cashText;
    public Text m_couponsText;

    public Text m_oreProductionRateText;
    public Text m_darkMatterProductionRateText;
    public Text m_preniumProductionRateText;

    // Start is called before the first frame update
    void Start()
    {
        UpdateResources();
        GetResourceProductionRates();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void UpdateResources()
    {
        Dictionary<string, string> queryDictionary = new Dictionary<string, string> ();
        queryDictionary.Add("type", "get/resources");
        queryDictionary.Add("token", NetworkingLogic.m_authenticationToken);

        string responseData = NetworkingLogic.SendAndReceiveData(queryDictionary);

        if (responseData == "-1")
        {
            return;
        }

        // The reply must be a flat JSON object holding all five keys. A missing key makes the
        // dictionary indexer throw, and any texts before it keep their new values.
        Dictionary<string, string> dataDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseData);
        m_oreText.text = dataDictionary["ore"];
        m_darkMatterText.text = dataDictionary["dark_matter"];
        m_preniumText.text = dataDictionary["prenium"];
        m_cashText.text = dataDictionary["cash"];
        m_couponsText.text = dataDictionary["coupons"];
    }

    public void GetResourceProductionRates()
    {
        Dictionary<string, string> queryDictionary = new Dictionary<string, string> ();
        queryDictionary.Add("type", "get/resource_production_rates");
        queryDictionary.Add("token", NetworkingLogic.m_authenticationToken);

        string responseData = NetworkingLogic.SendAndReceiveData(queryDictionary);

        if (responseData == "-1")
        {
            return;
        }

        Dictionary<string, string> dataDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseData);

        m_oreProductionRateText.text = dataDictionary["ore_production_rate"];
        m_darkMatterProductionRateText.text = dataDictionary["dark_matter_production_rate"];
        m_preniumProductionRateText.text = dataDictionary["prenium_production_rate"];
    }

    /// <summary>
    /// Reads the same five keys as UpdateResources but has no "-1" check, so the caller must pass a
    /// data object, not an error reply.
    /// </summary>
    public void UpdateResourcesNoTCPCall(string totalData)
    {
        Dictionary<string, string> dataDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(totalData);
        m_oreText.text = dataDictionary["ore"];
        m_darkMatterText.text = dataDictionary["dark_matter"];
        m_preniumText.text = dataDictionary["prenium"];
        m_cashText.text = dataDictionary["cash"];
        m_couponsText.text = dataDictionary["coupons"];
    }
}
