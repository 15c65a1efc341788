/*
 * Plain record for one rod: id, name, description, image key, level and price.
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
