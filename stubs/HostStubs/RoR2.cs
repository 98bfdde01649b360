// Stand-in for the game's own types: only the members the plug-in and the example use. The
// game's part, filling the catalog and firing onLoad, is the host's (the example or a test).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class RoR2Application
    {
        public static Action onLoad;
    }

    public static class SurvivorCatalog
    {
        public static readonly List<SurvivorDef> allSurvivorDefs = new List<SurvivorDef>();
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public bool hidden;
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
    }
}
