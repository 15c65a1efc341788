/*
 * Plain record for one fish: id, name, description, image key, level, weight and sell value.
 */
using UnityEngine;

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
