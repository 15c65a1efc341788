/*
 * Holds the game data that FishingController deserializes from JSON: rod and fish lists plus lines
 * of text. Public field names match the JSON keys, and a rod's level caps which fish levels can be
 * caught.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class Database
{
    public List<Rod> rods;
    public List<Fish> fish;

    public List<string> openingText;

    public List<string> speechBubbles;

    public List<string> shopKeeperBubbles;

}

public class Rod
{
    public int id;

    public string name;
    public string description;
    public string image;
    public int level;
    public int price;
}

public class Fish
{
    public int id;
    public string name;
    public string description;
    public string image;
    public int level;
    public int weight;
    public int sell;
}
