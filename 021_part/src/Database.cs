/*
 * Plain container for rod and fish records and text lists; FishingController indexes rods, fish
 * and openingText.
 */
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;

public class Database
{
   
    public List<Rod> rods;
    public List<Fish> fish;

    public List<string> openingText;

    public List<string> speechBubbles;

    public List<string> shopKeeperBubbles;
    
}
