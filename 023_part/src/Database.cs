/*
 * Plain data container holding lists of rods, fish and the game's dialogue and narrative strings.
 */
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
