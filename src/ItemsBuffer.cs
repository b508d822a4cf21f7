using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Pool of Item instances keyed by the prefab's GetInstanceID; items are disabled when pooled and
/// enabled by the caller.
/// </summary>
public class ItemsBuffer : MonoBehaviour
{
    // this class keeps a buffer of items to improve performance
    // by reusing the items as they are returned 
    // thereby not instantiating a new one each time and no GarbageCollection

    // all items need to have different id depending on their type

    // assign one of each item prefab, on the editor
    [SerializeField]
    private Item[] itemPrefabs;

    // number of items per type that will be created at the start of the game
    [SerializeField]
    private int initialBufferPerItem = 10;

    // singleton 
    public static ItemsBuffer Instance { get; private set; }

    // number of different types of items provided by the editor
    public int typesAvailable;

    // keep count of all items
    private List<Item> allItems = new List<Item>();

    // buffer of buffers, each one for a different type of item
    // identifies items by their id
    private Dictionary<int, List<Item>> buffer = new Dictionary<int, List<Item>>();

    // get all instanceIDs
    private List<int> instanceIDs = new List<int>();

    //  frequency of item buffer clean-up
    private int cleanUpFrequency = 200;
    private int nextTypeToGive;

    // item buffer clean-up count
    private int cleanUpCounter;

    // get all names
    private List<string> itemNames = new List<string>();

    public void Awake()
    {
        // A second copy removes only this component, so its GameObject and any pooled items it
        // would have made stay untouched.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
        }
        else
        {
            Instance = this;
        }

        // how many items does the inspector gives us
        typesAvailable = itemPrefabs.Length;
        // Round-robin cursor over itemPrefabs used by nextType.
        nextTypeToGive = 0;
        
    }

    // create initial items
    public void Start()
    {
        foreach (Item item in itemPrefabs)
        {
            // The prefab's instance ID is the pool key; retItem rebuilds the same key from
            // item.preFab, so preFab must be set on every created item.
            int instanceID = item.gameObject.GetInstanceID();

            // key = instanceID, value = created items
            buffer[instanceID] = new List<Item>();

            // The first item of each type stays active, unlike the initialBufferPerItem pooled
            // copies below, so each type has initialBufferPerItem + 1 entries to begin with.
            Item firstItem = Instantiate(item);
            firstItem.preFab = item;

            // instanceIDs and itemNames are filled in the same order as itemPrefabs, so an index
            // into either list also indexes the prefab array.
            instanceIDs.Add(instanceID);
            itemNames.Add(firstItem.itemName);

            buffer[instanceID] = new List<Item>();
            buffer[instanceID].Add(firstItem);
            allItems.Add(firstItem);

            for (int i = 0; i < initialBufferPerItem; i++)
            {
                Item newItem = Instantiate(item);
                newItem.preFab = item;
                newItem.gameObject.SetActive(false);
                
                buffer[instanceID].Add(newItem);
                allItems.Add(newItem);
            }
        }
    }

    // used to get new items generated
    public int nextType()
    {
        // Cycles 0..typesAvailable-1; with 3 types the calls return 0,1,2,0,... If typesAvailable
        // is 0 this always returns 0.
        int result = nextTypeToGive;
        nextTypeToGive++;
        if (nextTypeToGive >= typesAvailable)
        {
            nextTypeToGive = 0;
        }
        
        return result;
    }

    public Item getItemIndex(int index)
    {
        // Index follows itemPrefabs order; an out-of-range index throws.
        return getItem(instanceIDs[index]);
    }

    public Item getItem(ItemsSaveData itemToGet)
    {
        // Prefer the saved prefab reference, fall back to a lookup by name, and finally to type 0,
        // so a save naming an item that no longer exists still loads.
        if (itemToGet.ItemPrefab != null && buffer.ContainsKey(itemToGet.ItemPrefab.GetInstanceID()))
        {
            return getItem(itemToGet.ItemPrefab.GetInstanceID());
        }
        else
        {
            if (itemNames.Contains(itemToGet.ItemName))
            {
                return getItemIndex(itemNames.IndexOf(itemToGet.ItemName));
            }
            Debug.Log("Intance id missing " + itemToGet.ItemName);
            return getItemIndex(0);
        }
    }

    // used to get new items, reusing available ones
    public Item getItem(int instanceID)
    {
        // The clean-up counter is shared with retItem, so a sweep runs once every 201 combined
        // get/return calls.
        cleanUpCounter++;

        if (cleanUpCounter > cleanUpFrequency)
        {
            CheckItemsOwners();
            cleanUpCounter = 0;
        }
        
        if (!buffer.ContainsKey(instanceID))
        {
            Debug.Log("Intance id missing " + instanceID);
            // An unknown ID falls back to the first type rather than throwing.
            instanceID = instanceIDs[0];
        }

        // instanceID will be unique depending on the item provided in the inspector
        if (buffer[instanceID].Count > 0)
        {
            // Taking from the front; the item is still inactive and the caller must activate it.
            Item item = buffer[instanceID][0];
            buffer[instanceID].RemoveAt(0);
            return item;
        }
        else
        {
            // Only valid for IDs registered in Start: an ID added later by retItem has no matching
            // itemPrefabs entry, so IndexOf returns -1 and indexing throws.
            int index = instanceIDs.IndexOf(instanceID);

            Item newItem = Instantiate(itemPrefabs[index]);
            newItem.preFab = itemPrefabs[index];

            allItems.Add(newItem);

            // New items leave inactive, matching pooled ones.
            newItem.gameObject.SetActive(false);
            return newItem;
        }
    }

    // used to return items after they do their thing
    public void retItem(Item returnedItem)
    {
        returnedItem.gameObject.SetActive(false);
        // Keyed by the prefab, not the instance, so all copies of one type share a list.
        int instanceID = returnedItem.preFab.gameObject.GetInstanceID();

        // if it is not there, create a new entry
        if (buffer.TryGetValue(instanceID, out List<Item> itemList))
        {
            // add to existing list
            itemList.Add(returnedItem);

        }
        else
        {
            // Registers a type not seen in Start; its position in instanceIDs no longer lines up
            // with itemPrefabs or itemNames.
            instanceIDs.Add(instanceID);
            // new list for this particular type
            buffer[instanceID] = new List<Item>();
            // add item to list
            buffer[instanceID].Add(returnedItem);
        }

        // not all items will be returned to the buffer
        // so check them, in intervals
        cleanUpCounter++;
        if (cleanUpCounter > cleanUpFrequency)
        {
            CheckItemsOwners();
            cleanUpCounter = 0;
        }
    }

    // fix items hanging without an owner, should not happen, but should fix it
    public void CheckItemsOwners()
    {
        // Only active items are checked, since pooled items are always inactive. retItem is called
        // inside the loop, but it only changes buffer lists, not allItems, so iterating allItems
        // stays valid.
        foreach (Item item in allItems)
        {
            if (item.isActiveAndEnabled)
            {
                if (!item.CheckMachineAttached())
                {
                    Debug.LogWarning("Item without owner detected");
                    retItem(item);
                }
            }
        }
    }
}
