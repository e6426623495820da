/*
 * Finds four scene objects by name at start and lets UI callbacks show or hide each one by
 * flipping its active state.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaterConfig : MonoBehaviour
{
    public GameObject waterObj;
    public GameObject riversObj;
    public GameObject stoneObj;
    public GameObject lightObj;

    /// <summary>
    /// Overwrites any references set in the inspector. GameObject.Find only finds active objects,
    /// so these must be active when Start runs.
    /// </summary>
    void Start()
    {
        waterObj=GameObject.Find("Water");
        riversObj=GameObject.Find("Rivers");
        stoneObj = GameObject.Find("map_newRock4_1_kuskami3_2_export");
        lightObj = GameObject.Find("Directional light");
    }

    void Update()
    {

    }


    /// <summary>
    /// Each Check method flips one object between active and inactive.
    /// </summary>
    public void CheckWater()
    {
        if (waterObj.activeSelf)
        {
            waterObj.SetActive(false);
        }
        else
        {
            waterObj.SetActive(true);
        }
    }

    public void CheckRivers()
    {
        if (riversObj.activeSelf)
        {
            riversObj.SetActive(false);
        }
        else
        {
            riversObj.SetActive(true);
        }
    }

    public void CheckStone()
    {
        if (stoneObj.activeSelf)
        {
            stoneObj.SetActive(false);
        }
        else
        {
            stoneObj.SetActive(true);
        }
    }

    public void CheckLight()
    {
        if (lightObj.activeSelf)
        {
            lightObj.SetActive(false);
        }
        else
        {
            lightObj.SetActive(true);
        }
    }
}
