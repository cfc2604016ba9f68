/*
 * Replaces the object with an upgraded prefab when paid, using a passenger-specific prefab when
 * the player carries a passenger with a matching tag. CanPay checks, in order, that a prefab
 * exists, the cooldown has run out, any building is finished, the kingdom can afford it, stone
 * tech is present if required, and the spot is outside NotBuildable areas. Update counts the
 * cooldown down, and only the cooldown is saved.
 */
using System;
using UnityEngine;

[Serializable]
public class RequireTagUpgrade
{
    public string tag;
    public GameObject prefab;
}

[Serializable]
class PayableUpgradeData
{
    public float cooldown;
}

public class PayableUpgrade : Payable, IPersistent
{
    [Header("Upgrade")] 
    public GameObject nextPrefab;
    public bool requiresStoneTech;
    public float cooldown;
    public RequireTagUpgrade[] passengerUpgrades;
    public bool onlyInBuildableRegion = true;

    // Flag for debugging cooldown
    public static bool DebugDisableCooldown = false;

    public delegate void PayableUpgradeEvent(GameObject newObject);
    public event PayableUpgradeEvent OnPayableUpgraded;

    public override bool CanPay()
    {
        // First, check if we actually have an upgrade to use
        if (GetUpgradePrefab() == null)
            return false;

        // The cooldown is seconds left, reduced in Update. It is ignored while the static debug
        // flag is set.
        if (cooldown > 0f && !DebugDisableCooldown)
            return false;

        WorkableBuilding building = GetComponent<WorkableBuilding>();
        if (building != null && building.underConstruction)
            return false;

        // Then check if the kingdom can afford it
        if (!base.CanPay())
            return false;

        // This means it needs stone tech
        if (requiresStoneTech && !Managers.kingdom.stoneBuildingUnlocked)
            return false;

        if (onlyInBuildableRegion)
        {
            const float height = 0.5f;
            // Check slightly above the button
            Vector2 point = (Vector2)transform.position + new Vector2(0, height);
            int layerMask = LayerMask.GetMask("NotBuildable");
            if (Physics2D.OverlapPoint(point, layerMask) != null)
            {
                return false;
            }
        }

        return true;
    }
    
    void Update()
    {
        if (cooldown > 0f)
        {
            cooldown -= Time.deltaTime;
        }
    }
    
    public override void Pay()
    {
        GameObject upgradePrefab = GetUpgradePrefab(true);
        GameObject newObject = Instantiate(upgradePrefab);
        // Keeps the prefab's own z but takes this object's local x and y and its scale, so the
        // upgrade lands in place and faces the same way.
        float z = newObject.transform.position.z;
        newObject.transform.parent = transform.parent;
        newObject.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
        newObject.transform.localScale = transform.localScale;
        if (OnPayableUpgraded != null)
        {
            OnPayableUpgraded(newObject);
        }
        
        Deselect();
        // Destroy takes effect at the end of the frame, so the tag check below still sees this
        // object.
        Destroy(gameObject);
        
        // We don't really do these to tally achievments, but this is a convenient flag
        if (gameObject.CompareTag("WallFoundation"))
        {
            Managers.stats.Increment(Stat.WallsBuilt);
        }
    }

    private GameObject GetUpgradePrefab(bool paid = false)
    {
        GameObject upgradePrefab;

        Player player = Managers.kingdom.player;

        // Check for passenger upgrade
        if (player.passenger != null)
        {
            // The first entry whose tag matches the passenger wins. CanPay calls this with paid
            // false, so checking never uses up the passenger.
            for (int upgradePair = 0; upgradePair < passengerUpgrades.Length; ++upgradePair)
            {
                if (player.passenger.CompareTag(passengerUpgrades[upgradePair].tag))
                {
                    upgradePrefab = passengerUpgrades[upgradePair].prefab;
                    if (paid)
                    {
                        player.OnPassengerUsed();
                    }
                    return upgradePrefab;
                }
            }
        }

        return nextPrefab;
    }

    public void ApplyData(object data)
    {
        PayableUpgradeData upgradeData = (PayableUpgradeData)data;
        cooldown = upgradeData.cooldown;
    }

    public object RetrieveData()
    {
        return new PayableUpgradeData
        {
            cooldown = cooldown
        };
    }
}
