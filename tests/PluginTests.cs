/*
 * Tests check that the Enforcer compatibility plug-in, once added to a GameObject, waits for
 * onLoad, finds the official Enforcer by its internal or body name, registers any classic and
 * Nemesis Enforcers it finds as Survariants variants of it, and hides them from the survivor list.
 * Each test starts from catalogs the constructor has emptied and an unhooked onLoad. It adds
 * survivors with AddSurvivor, then loads the plug-in and fires onLoad, in that order. The
 * assertions compare catalog entries by reference, so each test keeps the SurvivorDef objects it
 * created.
 */
using System.Linq;
using RoR2;
using Survariants;
using UnityEngine;
using Xunit;

// The host's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnforcerSurvariantsCompat.Tests
{
    // Each test plays the host: it fills the catalog, adds the plug-in to a GameObject (so its
    // Awake runs) and fires onLoad.
    public class PluginTests
    {
        /// <summary>
        /// The exact description each registered variant must carry; Assert.Equal compares it in
        /// full, so any change of wording fails the tests.
        /// </summary>
        private const string ClassicDescription = "The classic Enforcer joins the Hallowed Concepts Enforcer as a selectable variant.";
        private const string NemesisDescription = "The Nemesis Enforcer joins the Hallowed Concepts Enforcer as a selectable variant.";

        public PluginTests()
        {
            // Clearing onLoad drops the handlers of plug-ins loaded by earlier tests, which would
            // otherwise run again on this test's onLoad and add variants of their own.
            RoR2Application.onLoad = null;
            SurvivorCatalog.allSurvivorDefs.Clear();
            // Touching the stand-in also loads the Survariants assembly before onLoad fires.
            SurvivorVariantCatalog.SurvivorVariantDefs.Clear();
        }

        private static SurvivorDef AddSurvivor(string internalName, string bodyName, string nameToken)
        {
            SurvivorDef survivor = new SurvivorDef { cachedName = internalName };
            // A null body name leaves bodyPrefab null, for a survivor with no body prefab, and the
            // name token is then ignored.
            if (bodyName != null)
            {
                survivor.bodyPrefab = new GameObject(bodyName);
                ((CharacterBody)survivor.bodyPrefab.AddComponent(typeof(CharacterBody))).baseNameToken = nameToken;
            }
            SurvivorCatalog.allSurvivorDefs.Add(survivor);
            return survivor;
        }

        /// <summary>
        /// Returns the plug-in component so a test can destroy it; AddComponent has already run its
        /// Awake.
        /// </summary>
        private static Component LoadPlugin() =>
            new GameObject("BepInEx").AddComponent(typeof(EnforcerSurvariantsCompatPlugin));

        private static void LoadPluginAndFireOnLoad()
        {
            LoadPlugin();
            // Invoked without ?. so that a plug-in that never hooked onLoad fails the test with a
            // NullReferenceException, since the constructor left onLoad null.
            RoR2Application.onLoad();
        }

        /// <summary>
        /// Assert.Same demands the very SurvivorDef objects from the catalog, not copies with equal
        /// fields.
        /// </summary>
        private static void AssertVariant(SurvivorVariantDef variant, SurvivorDef target, SurvivorDef survivor,
            string displayName, string description)
        {
            Assert.Same(target, variant.TargetSurvivor);
            Assert.Same(survivor, variant.VariantSurvivor);
            Assert.Equal(displayName, variant.DisplayName);
            Assert.Equal(description, variant.Description);
        }

        [Fact]
        public void WaitsForCatalogThenRegistersAndHidesBothVariantsOnce()
        {
            SurvivorDef other = AddSurvivor("Commando", "CommandoBody", "COMMANDO_BODY_NAME");
            SurvivorDef official = AddSurvivor("Enforcer2", "Enforcer2Body", "ENFORCER2_NAME");
            SurvivorDef classic = AddSurvivor("Enforcer", "EnforcerBody", "ENFORCER_NAME");
            SurvivorDef nemesis = AddSurvivor("Nemforcer", "NemesisEnforcerBody", "NEMFORCER_NAME");

            LoadPlugin();
            // Nothing is registered before onLoad fires.
            Assert.Empty(SurvivorVariantCatalog.SurvivorVariantDefs);
            RoR2Application.onLoad();
            // The second firing must not add a second pair of variants.
            RoR2Application.onLoad();

            Assert.False(other.hidden);
            Assert.False(official.hidden);
            Assert.True(classic.hidden);
            Assert.True(nemesis.hidden);
            // Assert.Collection demands exactly two entries in this order, while the Commando and
            // the official Enforcer stay listed.
            Assert.Collection(SurvivorVariantCatalog.SurvivorVariantDefs,
                variant => AssertVariant(variant, official, classic, "Classic Enforcer", ClassicDescription),
                variant => AssertVariant(variant, official, nemesis, "NEMFORCER_NAME", NemesisDescription));
        }

        /// <summary>
        /// With no official Enforcer to target, neither variant is registered or hidden.
        /// </summary>
        [Fact]
        public void LeavesEverySurvivorWithoutOfficialEnforcer()
        {
            AddSurvivor("Enforcer", "EnforcerBody", "ENFORCER_NAME");
            AddSurvivor("Nemforcer", "NemesisEnforcerBody", "NEMFORCER_NAME");
            LoadPluginAndFireOnLoad();

            Assert.DoesNotContain(SurvivorCatalog.allSurvivorDefs, survivor => survivor.hidden);
            Assert.Empty(SurvivorVariantCatalog.SurvivorVariantDefs);
        }

        /// <summary>
        /// A lone Nemesis Enforcer is still registered when there is no classic one.
        /// </summary>
        [Fact]
        public void RegistersTheOnlyVariantFound()
        {
            SurvivorDef official = AddSurvivor("Enforcer2", "Enforcer2Body", "ENFORCER2_NAME");
            SurvivorDef nemesis = AddSurvivor("Nemforcer", "NemesisEnforcerBody", "NEMFORCER_NAME");
            LoadPluginAndFireOnLoad();

            Assert.True(nemesis.hidden);
            AssertVariant(Assert.Single(SurvivorVariantCatalog.SurvivorVariantDefs), official, nemesis,
                "NEMFORCER_NAME", NemesisDescription);
        }

        [Fact]
        public void UnhooksFromOnLoadWhenDestroyed()
        {
            AddSurvivor("Enforcer2", "Enforcer2Body", "ENFORCER2_NAME");
            AddSurvivor("Enforcer", "EnforcerBody", "ENFORCER_NAME");

            // Destroy runs the plug-in's OnDestroy, which must remove its handler; the ?. on the
            // next line is needed because onLoad is then null again.
            Object.Destroy(LoadPlugin());
            RoR2Application.onLoad?.Invoke();

            Assert.Empty(SurvivorVariantCatalog.SurvivorVariantDefs);
        }

        /// <summary>
        /// Each row names the official Enforcer by only one name, in a different case from
        /// "Enforcer2" or "Enforcer2Body", so the match must ignore case and needs just one of the
        /// two names.
        /// </summary>
        [Theory]
        [InlineData("enforcer2", "OtherBody")]
        [InlineData("Other", "ENFORCER2BODY")]
        public void IdentifiesOfficialEnforcerByInternalOrBodyName(string internalName, string bodyName)
        {
            SurvivorDef official = AddSurvivor(internalName, bodyName, "OTHER_NAME");
            AddSurvivor("Enforcer", "EnforcerBody", "ENFORCER_NAME");
            LoadPluginAndFireOnLoad();

            Assert.Same(official, Assert.Single(SurvivorVariantCatalog.SurvivorVariantDefs).TargetSurvivor);
        }

        /// <summary>
        /// A null display name means nothing is registered and the candidate stays listed. Rows
        /// three and four show that a classic Enforcer needs its body name, or its internal name
        /// and name token together. A Nemesis one is found by any one of its three names, and its
        /// expected display name is "NEMFORCER_NAME" even when its own token is "OTHER_NAME".
        /// </summary>
        [Theory]
        [InlineData("Other", "enforcerbody", "OTHER_NAME", "Classic Enforcer")]
        [InlineData("enforcer", "OtherBody", "enforcer_name", "Classic Enforcer")]
        [InlineData("Enforcer", "OtherBody", "OTHER_NAME", null)]
        [InlineData("Other", "OtherBody", "ENFORCER_NAME", null)]
        [InlineData("nemforcer", "OtherBody", "OTHER_NAME", "NEMFORCER_NAME")]
        [InlineData("Other", "NEMESISENFORCERBODY", "OTHER_NAME", "NEMFORCER_NAME")]
        [InlineData("Other", "OtherBody", "nemforcer_name", "NEMFORCER_NAME")]
        public void IdentifiesVariantsByTheirNames(string internalName, string bodyName, string nameToken, string displayName)
        {
            AddSurvivor("Enforcer2", "Enforcer2Body", "ENFORCER2_NAME");
            SurvivorDef candidate = AddSurvivor(internalName, bodyName, nameToken);
            LoadPluginAndFireOnLoad();

            // SingleOrDefault yields null when nothing was registered and throws when more than
            // one was, so each row allows at most one variant.
            Assert.Equal(displayName, SurvivorVariantCatalog.SurvivorVariantDefs.SingleOrDefault()?.DisplayName);
            // The candidate must be hidden exactly when a variant was registered.
            Assert.Equal(displayName != null, candidate.hidden);
        }

        [Fact]
        public void ReadsSurvivorWithoutBodyPrefab()
        {
            // Listed first, so every rule reads it before reaching the survivors it looks for.
            AddSurvivor("Enforcer", null, null);
            AddSurvivor("Enforcer2", "Enforcer2Body", "ENFORCER2_NAME");
            SurvivorDef nemesis = AddSurvivor("Nemforcer", "NemesisEnforcerBody", "NEMFORCER_NAME");
            LoadPluginAndFireOnLoad();

            // Only the Nemesis Enforcer is registered; the survivor without a body prefab is not
            // taken as the classic one.
            Assert.Same(nemesis, Assert.Single(SurvivorVariantCatalog.SurvivorVariantDefs).VariantSurvivor);
        }
    }
}
