// The start: does the host's part and no more. The game fills its survivor catalog from a
// survivors file, BepInEx loads the named plug-in assemblies and adds each plug-in to a
// GameObject, then the game fires onLoad and shows the survivors still listed.
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: Example SURVIVORS_FILE [PLUGIN_ASSEMBLY...]");
    return 1;
}

// One survivor a line: internal name, body prefab name, name token.
foreach (string line in File.ReadAllLines(args[0]))
{
    string[] names = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    GameObject bodyPrefab = new GameObject(names[1]);
    ((CharacterBody)bodyPrefab.AddComponent(typeof(CharacterBody))).baseNameToken = names[2];
    SurvivorCatalog.allSurvivorDefs.Add(new SurvivorDef { cachedName = names[0], bodyPrefab = bodyPrefab });
}

GameObject manager = new GameObject("BepInEx");
foreach (string assemblyName in args.Skip(1))
{
    Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, assemblyName + ".dll"));
    foreach (Type pluginType in assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin))))
        manager.AddComponent(pluginType);
}

RoR2Application.onLoad?.Invoke();
Console.WriteLine("Survivors listed: " +
                  string.Join(", ", SurvivorCatalog.allSurvivorDefs.Where(survivor => !survivor.hidden).Select(survivor => survivor.cachedName)));
return 0;
