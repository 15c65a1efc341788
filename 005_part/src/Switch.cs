/*
 * Holds the player object plus matching on/off road objects and tilemap renderers.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class Switch : MonoBehaviour
{

    public GameObject player;
    public GameObject[] OnRoads;
    public GameObject[] OffRoads;

    public TilemapRenderer[] onArtAssets;
    public TilemapRenderer[] offArtAssets;
}
