/*
 * Asset holding three independent string lists, part1List, part2List and part3List, with no logic.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldMapRandomNameData : ScriptableObject {

    public List<string> part1List = new List<string>();
    public List<string> part2List = new List<string>();
    public List<string> part3List = new List<string>();
}
