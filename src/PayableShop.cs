/*
 * Sells droppable items that sit in a fixed row of maxItems slots beside the shop until picked up.
 * Pay spawns one kinematic item into the first free slot, bumps a bow or hammer stat by tag and
 * raises OnItemBought. Resupply refills empty slots one at a time. GetItemCount both counts and
 * prunes slots, and GetItems, CanPay and the refill loop all rely on that pruning. Persistence
 * stores links to the active items and puts them back into slots on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
class PayableShopData
{
    public List<PersistentObjectLink> items;
}

public class PayableShop : Payable, IPersistent
{
    [Header("Shop")]
    public Droppable itemPrefab;
    public float itemSpacing = .2f;
    public Vector2 itemPlacement;
    public int maxItems;

    /// <summary>
    /// Slot array sized once in Awake; a null entry is a free slot.
    /// </summary>
    private Droppable[] _items;

    public event Action<Droppable> OnItemBought;
    
    public override void Awake()
    {
        base.Awake();
        _items = new Droppable[maxItems];
    }
    
    public override void Start()
    {
        base.Start();
        
        Managers.kingdom.AddShop(this);
    }

    public int GetItemCount()
    {
        if (_items == null)
            return 0;

        int count = 0;
        for (int i = 0; i < _items.Length; i++)
        {
            // Clearing a slot here is what frees it for AddItem, so counting changes the array.
            if (_items[i] != null)
                // Don't count dropped items, or items that are too far away
                if (_items[i].pickedUp || !_items[i].gameObject.activeInHierarchy || Mathf.Abs(_items[i].transform.position.x - transform.position.x) > 3f)
                    _items[i] = null;
                else
                    ++count;
        }

        return count;
    }

    public IEnumerable<Droppable> GetItems()
    {
        GetItemCount(); // Updates list
        for (int i = 0; i < _items.Length; i++)
        {
            if(_items[i] != null)
                yield return _items[i];
        }
    }

    public override bool CanPay()
    {
        // Make sure payer can afford to pay for item
        if (!base.CanPay())
            return false;

        return GetItemCount() < maxItems;
    }

    private void AddItem(Droppable item)
    {
        // If every slot is taken, the item is left where it spawned. Pay relies on CanPay having
        // found a free slot.
        for (int i = 0; i < _items.Length; i++)
        {
            if (_items[i] == null)
            {
                _items[i] = item;

                Vector3 itemPos = itemPlacement;
                // The slot offset is mirrored by the shop's x scale and nudged in z per slot. For
                // example, placement x 0.5, spacing 0.2, slot 2 and scale -1 give x = -0.9 and z
                // lowered by 0.008.
                itemPos.x += (i * itemSpacing);
                itemPos.x *= transform.localScale.x;
                itemPos.z -= 0.01f - (0.001f * i);
                item.transform.position = transform.position + itemPos;
                return;
            }
        }
    }

    public override void Pay()
    {
        Droppable item = CreateItem();
        AddItem(item);

        // The stat is chosen by the shop's tag; other tags sell without counting.
        if (gameObject.CompareTag("ShopBow"))
            Managers.stats.Increment(Stat.BowsBought);
        else if(gameObject.CompareTag("ShopHammer"))
            Managers.stats.Increment(Stat.HammersBought);
        
        if(OnItemBought != null)
            OnItemBought(item);
    }

    private Droppable CreateItem(bool blink = true)
    {
        Droppable item = Pool.Spawn(itemPrefab);
        item.transform.parent = transform.parent;
        item.dropper = gameObject;
        item.GetComponent<Rigidbody2D>().isKinematic = true;
        if(blink)
            item.GetComponent<SpriteFX>().BlinkOverlay(new Color(1f, 1f, 1f, .6f));

        return item;
    }

    public void Resupply()
    {
        StartCoroutine(ReplenishInternal());
    }
    
    private IEnumerator ReplenishInternal()
    {
        // numItems caps the refill at the gap measured now, and the loop test stops early if slots
        // fill another way. For example, maxItems 3 with 1 present adds 2 items 0.2 s apart.
        int numItems = maxItems - GetItemCount();

        while(numItems > 0 && GetItemCount() < maxItems)
        {
            numItems--;
            AddItem(CreateItem());
            yield return new WaitForSeconds(0.2f);
        }
    }

    public override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.black;
        // The box spans from the first slot to the last and ignores the x-scale mirroring.
        Vector3 size = new Vector3(itemSpacing * (maxItems - 1), 0, 0);

        Vector3 point = transform.position + (Vector3)itemPlacement + size / 2f;

        Gizmos.DrawWireCube(point, size);
    }
    
    object IPersistent.RetrieveData()
    {
        PayableShopData data = new PayableShopData();
        data.items = new List<PersistentObjectLink>();
        foreach(Droppable item in _items)
        {
            // Inactive items are skipped, so pooled items that were returned are not saved.
            if(item != null && item.gameObject.activeInHierarchy)
                data.items.Add(new PersistentObjectLink(item));
        }
        return data;
    }
    
    void IPersistent.ApplyData(object data)
    {
        PayableShopData shopData = data as PayableShopData;
        foreach(PersistentObjectLink link in shopData.items)
        {
            AddItem(link.GetComponent<Droppable>());
            // Made kinematic again so restored items hold their slot position instead of falling.
            link.GetComponent<Rigidbody2D>().isKinematic = true;
        }
    }

    public override void OnDestroy()
    {
        // Unregisters before base cleanup, matching the AddShop call in Start.
        Managers.kingdom.RemoveShop(this);
        base.OnDestroy();
    }
}
