using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelSaveData
{
// holds all constructed items at the moment of saving
    // used to reconstruct the level

    // type of object that can hold various types, is json friendly
    public ConstructedItems[] occupancy;

    public LevelSaveData(List<ConstructedItems> constructedItems)
    {
        occupancy = constructedItems.ToArray();
    }

    // method to help retrieve info
    public List<ConstructedItems> data => new List<ConstructedItems>(occupancy);
}
