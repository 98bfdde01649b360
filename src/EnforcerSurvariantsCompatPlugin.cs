/*
 * Once the game finishes loading, this plugin finds the Survariants variant types by name through
 * reflection and, if they are present, registers EnforcerGang's classic and Nemesis Enforcer
 * survivors as variants of the official Enforcer. Survivors are matched by internal name, body
 * prefab name or body name token. Each variant definition is created as a ScriptableObject, filled
 * through reflected public properties or fields, and passed to the catalog's static add method,
 * after which the variant survivor is hidden. Registration runs at most once per plugin instance,
 * and failures are logged rather than thrown.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using RoR2;
using UnityEngine;

namespace EnforcerSurvariantsCompat
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class EnforcerSurvariantsCompatPlugin : BaseUnityPlugin
    {
        private const string PluginGuid = "com.evvetix.enforcersurvariantscompat";
        private const string PluginName = "Enforcer Survariants Compatibility";
        private const string PluginVersion = "1.1.1";

        private static ManualLogSource Log;
        /// <summary>
        /// Set before any work is done, so a later onLoad call returns at once even when the first
        /// attempt failed part way.
        /// </summary>
        private bool registrationAttempted;

        private void Awake()
        {
            Log = Logger;
            // The lookups below read SurvivorCatalog, so they wait for the load event instead of
            // running here in Awake.
            RoR2Application.onLoad += RegisterCompatibility;
            Logger.LogInfo("Loaded. Will register EnforcerGang's Enforcer survivors as variants of the official Enforcer after survivor catalogs load.");
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the event from calling into a destroyed plugin.
            RoR2Application.onLoad -= RegisterCompatibility;
        }

        private void RegisterCompatibility()
        {
            if (registrationAttempted) return;
            registrationAttempted = true;

            try
            {
                // Resolving the types by name avoids a compile-time dependency on Survariants; if
                // either type is absent, the plugin logs at info level and does nothing.
                Type variantType = FindType("Survariants.SurvivorVariantDef");
                Type catalogType = FindType("Survariants.SurvivorVariantCatalog");
                if (variantType == null || catalogType == null)
                {
                    Logger.LogInfo("Survariants API not found; compatibility is inactive."); 
                    return;
                }

                // FirstOrDefault keeps the first match in catalog order, so any later survivor
                // matching the same predicate is ignored.
                SurvivorDef officialEnforcer = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(IsOfficialEnforcer);
                SurvivorDef enforcerGangEnforcer = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(IsEnforcerGangEnforcer);
                SurvivorDef enforcerGangNemforcer = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(IsNemforcer);

                // Only the official Enforcer is required; either EnforcerGang survivor may be
                // missing without stopping the other's registration.
                if (officialEnforcer == null)
                {
                    Logger.LogWarning("Could not identify the Hallowed Concepts Enforcer. No survivor was hidden or changed.");
                    return;
                }

                // Takes the first public static AddSurvivorVariant with exactly one parameter
                // whose type is the variant type or a base of it, skipping overloads of any other
                // shape.
                MethodInfo addVariant = catalogType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(method => method.Name == "AddSurvivorVariant" &&
                                              method.GetParameters().Length == 1 &&
                                              method.GetParameters()[0].ParameterType.IsAssignableFrom(variantType));
                if (addVariant == null)
                {
                    Logger.LogError("Survariants is installed, but its AddSurvivorVariant API was not found.");
                    return;
                }

                // The two results are OR-ed, so the final warning appears only when neither
                // registration succeeded, including when both survivors were not found.
                bool success = false;

                if (enforcerGangEnforcer != null)
                    success |= RegisterVariant(addVariant, variantType, officialEnforcer, enforcerGangEnforcer,
                        "EnforcerGangEnforcerVariant", "Classic Enforcer",
                        "The classic Enforcer joins the Hallowed Concepts Enforcer as a selectable variant.");
                else Logger.LogWarning("Could not identify EnforcerGang's classic Enforcer survivor.");

                if (enforcerGangNemforcer != null)
                    success |= RegisterVariant(addVariant, variantType, officialEnforcer, enforcerGangNemforcer,
                        "EnforcerGangNemforcerVariant", "NEMFORCER_NAME",
                        "The Nemesis Enforcer joins the Hallowed Concepts Enforcer as a selectable variant.");
                else Logger.LogWarning("Could not identify EnforcerGang's Nemesis Enforcer survivor.");

                if (!success) Logger.LogWarning("No Enforcer variants were registered.");
            }
            catch (Exception exception)
            {
                Logger.LogError($"Failed to register Enforcer variant: {exception}");
            }
        }

        /// <summary>
        /// Scans the assemblies loaded at call time and returns the first match; GetType with false
        /// returns null instead of throwing.
        /// </summary>
        private static Type FindType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName, false);
                if (type != null) return type;
            }
            return null;
        }

        /// <summary>
        /// Null names become empty strings so Equals never runs on null; either name matching
        /// case-insensitively is enough.
        /// </summary>
        private static bool IsOfficialEnforcer(SurvivorDef survivor)
        {
            string internalName = survivor.cachedName ?? string.Empty;
            string bodyName = survivor.bodyPrefab != null ? survivor.bodyPrefab.name : string.Empty;
            return internalName.Equals("Enforcer2", StringComparison.OrdinalIgnoreCase)
                || bodyName.Equals("Enforcer2Body", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A body named EnforcerBody matches on its own, but the internal name Enforcer also needs
        /// the body token ENFORCER_NAME. For example, cachedName Enforcer with token OTHER_NAME on
        /// a differently named body is rejected. The token is empty when there is no prefab or no
        /// CharacterBody.
        /// </summary>
        private static bool IsEnforcerGangEnforcer(SurvivorDef survivor)
        {
            string internalName = survivor.cachedName ?? string.Empty;
            string bodyName = survivor.bodyPrefab != null ? survivor.bodyPrefab.name : string.Empty;
            string baseName = survivor.bodyPrefab != null
                ? survivor.bodyPrefab.GetComponent<CharacterBody>()?.baseNameToken ?? string.Empty
                : string.Empty;

            return bodyName.Equals("EnforcerBody", StringComparison.OrdinalIgnoreCase)
                || (internalName.Equals("Enforcer", StringComparison.OrdinalIgnoreCase)
                    && baseName.Equals("ENFORCER_NAME", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Any one of the three names is enough here, which is a looser test than the one for the
        /// classic Enforcer.
        /// </summary>
        private static bool IsNemforcer(SurvivorDef survivor)
        {
            string internalName = survivor.cachedName ?? string.Empty;
            string bodyName = survivor.bodyPrefab != null ? survivor.bodyPrefab.name : string.Empty;
            string baseName = survivor.bodyPrefab != null
                ? survivor.bodyPrefab.GetComponent<CharacterBody>()?.baseNameToken ?? string.Empty
                : string.Empty;

            return bodyName.Equals("NemesisEnforcerBody", StringComparison.OrdinalIgnoreCase)
                || internalName.Equals("Nemforcer", StringComparison.OrdinalIgnoreCase)
                || baseName.Equals("NEMFORCER_NAME", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true only when the add call completes without an exception. The survivor is
        /// hidden only after that call succeeds, so a failed registration leaves it selectable.
        /// </summary>
        private bool RegisterVariant(MethodInfo addVariant, Type variantType, SurvivorDef targetSurvivor,
            SurvivorDef variantSurvivor, string internalName, string displayNameToken, string description)
        {
            try
            {
                ScriptableObject variantDef = ScriptableObject.CreateInstance(variantType);
                variantDef.name = internalName;
                SetMember(variantDef, "DisplayName", displayNameToken);
                SetMember(variantDef, "VariantSurvivor", variantSurvivor);
                SetMember(variantDef, "TargetSurvivor", targetSurvivor);
                SetMember(variantDef, "Description", description);
                // The target is null because the method is static; exceptions it throws arrive
                // wrapped in TargetInvocationException and are caught below.
                addVariant.Invoke(null, new object[] { variantDef });
                variantSurvivor.hidden = true;
                Logger.LogInfo($"Registered {displayNameToken} as a variant of the official Enforcer.");
                return true;
            }
            catch (Exception exception)
            {
                Logger.LogError($"Failed to register {displayNameToken} as an Enforcer variant: {exception}");
                return false;
            }
        }

        /// <summary>
        /// Prefers a writable public instance property and falls back to a public instance field.
        /// Otherwise it throws MissingMemberException, which RegisterVariant catches and turns into
        /// a false result.
        /// </summary>
        private static void SetMember(object target, string name, object value)
        {
            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, value);
                return;
            }

            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }

            throw new MissingMemberException(type.FullName, name);
        }
    }
}
