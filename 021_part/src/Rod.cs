/*
 * Plain rod record; FishingController uses level as the mini-game arrow speed.
 */
using UnityEngine;

public class Rod
{
    public int id;
    public string name;
    public string description;
    public string image;
    public int level;
    public int price;

}
