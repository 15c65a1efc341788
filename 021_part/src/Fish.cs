/*
 * Plain fish record; image is a Resources path, and sell is added to money.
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
