// Stand-in for the Survariants mod: only the members the plug-in reaches by reflection. It keeps
// each variant, as the mod's variant picker lists it under its target survivor, and prints what
// the picker would offer.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace Survariants
{
    public class SurvivorVariantDef : ScriptableObject
    {
        public string DisplayName;
        public SurvivorDef VariantSurvivor;
        public SurvivorDef TargetSurvivor;
        public string Description;
    }

    public static class SurvivorVariantCatalog
    {
        public static readonly List<SurvivorVariantDef> SurvivorVariantDefs = new List<SurvivorVariantDef>();

        public static void AddSurvivorVariant(SurvivorVariantDef variant)
        {
            SurvivorVariantDefs.Add(variant);
            Console.WriteLine($"[Survariants] {variant.TargetSurvivor.cachedName} offers {variant.VariantSurvivor.cachedName} " +
                              $"as \"{variant.DisplayName}\": {variant.Description}");
        }
    }
}
