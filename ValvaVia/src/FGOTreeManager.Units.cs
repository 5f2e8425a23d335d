public partial class FGOTreeManager
{
    /// <summary>
    /// InitUnits is static and takes no arguments, so it does its work only through the Define
    /// calls it makes, one per name and in source order. Each Define gets a lambda that takes an
    /// FGOTreeItemInterface. Building these lambdas does not run them: the Base, Anim2DDef,
    /// EnsureBoneExists and Attachment calls inside a body run only when something invokes that
    /// delegate. No body captures a local variable, so each delegate's calls are fixed by its
    /// string literals and by the static methods it calls.
    /// </summary>
    [GOTreeInit]
    public static void InitUnits()
    {
        // Every entry has this shape. Base comes first with a prefab path and the fixed arguments
        // false and null, and most entries follow it with one Anim2DDef carrying an animation key.
        // No entry in this method calls anything before Base, so a new entry should keep Base as
        // its first statement.
        Define("Hopper", (FGOTreeItemInterface item) =>
        {
            // The second and third arguments of Base are false and null in every entry of this
            // method. Giving one entry different values would set it apart from all the others, so
            // check the call sites before changing them.
            Base("Prefabs/Characters/NPC", false, null);
            // Here the key matches the Define name. Many later entries do not follow that rule, so
            // a key cannot be worked out from a name and must be read from each entry.
            Anim2DDef("Hopper");
        });
        // HopperPI's body is call-for-call the same as Hopper's: same path and the same "Hopper"
        // key. Each name still owns its own lambda, so editing one entry does not change the
        // other.
        Define("HopperPI", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Hopper");
        });
        // Steve is the first entry to add a third call. After its animation key it calls
        // EnsureBoneExists("Launch_Bone"), which 22 entries do in all, on the NPC, Mob, Unit and
        // Character prefab paths.
        Define("Steve", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Steve");
            // In every entry that has this call, it comes after Anim2DDef, and the bone name is
            // always the literal "Launch_Bone". Renaming that bone means editing all 22
            // occurrences by hand, because no shared constant holds the name.
            EnsureBoneExists("Launch_Bone");
        });
        Define("Max", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Max");
        });
        Define("Joyce", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Joyce");
        });
        // Lucas matches Steve's three-call pattern, with its own "Lucas" key and the Launch_Bone
        // call.
        Define("Lucas", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Lucas");
            // This is the second of three "Prefabs/Characters/NPC" entries that call
            // EnsureBoneExists; the third is Will.
            EnsureBoneExists("Launch_Bone");
        });
        // Mike, Dustin, Nancy, Jonathan and Erica pass keys equal to their names and stop after
        // Anim2DDef, with no bone call.
        Define("Mike", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Mike");
        });
        Define("Dustin", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Dustin");
        });
        Define("Nancy", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Nancy");
        });
        Define("Jonathan", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Jonathan");
        });
        Define("Erica", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Erica");
        });
        // Eleven and ElevenInjured01 each pass their own key, so the two names share only the NPC
        // prefab path.
        Define("Eleven", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Eleven");
        });
        Define("ElevenInjured01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("ElevenInjured01");
        });
        // Will is the third NPC-path entry to call EnsureBoneExists("Launch_Bone") after its
        // animation key.
        Define("Will", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Will");
            EnsureBoneExists("Launch_Bone");
        });
        // SteveNPC passes the separate key "SteveNPC" and makes no Launch_Bone call. Of the calls
        // in Steve's entry, it shares only the prefab path.
        Define("SteveNPC", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("SteveNPC");
        });
        // Murray passes the shared key "NPC.Idle" rather than its own name. Bruce, MisterMelvald,
        // Tom and Ivan pass the same string further down.
        Define("Murray", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            // Because several names pass this exact string, a change to the key text here does not
            // reach the other entries that use "NPC.Idle".
            Anim2DDef("NPC.Idle");
        });
        // KarenWheelerSwimsuit passes "NPC.Idle.NoFlip", a string distinct from Murray's
        // "NPC.Idle", so the two entries are not interchangeable even though both keys start the
        // same way.
        Define("KarenWheelerSwimsuit", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPC.Idle.NoFlip");
        });
        Define("Robin", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("Robin");
        });
        // HeatherSwimsuit passes "NPC.Walk". The only other entry that does so is Kline, near the
        // end of the method.
        Define("HeatherSwimsuit", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPC.Walk");
        });
        // BillySwimsuit and BillyJeans each pass their own key. BillyFlayed and BillySaunaFlayed
        // later use the "Prefabs/Characters/Mob" path with keys of their own.
        Define("BillySwimsuit", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("BillySwimsuit");
        });
        Define("BillyJeans", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("BillyJeans");
        });
        // MrsDriscoll and GrannyPerkins pass their own keys on the NPC path. FlayedMrsDriscoll and
        // FlayedGrannyPerkins further down are separate Mob-path entries with separate keys.
        Define("MrsDriscoll", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("MrsDriscoll");
        });
        Define("GrannyPerkins", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("GrannyPerkins");
        });
        // MallMale01 passes "MallMale", which has no number. Scientist01 and HospitalNurse pass
        // the same key, so three names share it.
        Define("MallMale01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("MallMale");
        });
        // MallFemale01 and MallFemale02 both pass "MallFemale", so their bodies are identical
        // apart from the Define name.
        Define("MallFemale01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("MallFemale");
        });
        Define("MallFemale02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("MallFemale");
        });
        // LoungeMale passes a key equal to its name. The LoungeFemale entry that follows passes
        // the same "LoungeMale" string.
        Define("LoungeMale", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("LoungeMale");
        });
        // This body makes exactly the same calls as LoungeMale's. Only the Define name tells the
        // two apart.
        Define("LoungeFemale", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("LoungeMale");
        });
        // PoolMale01 passes "PoolFemale01". PoolMale02 and PoolFemale01 pass it too, so three of
        // the four Pool names share one key.
        Define("PoolMale01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("PoolFemale01");
        });
        Define("PoolMale02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("PoolFemale01");
        });
        Define("PoolFemale01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("PoolFemale01");
        });
        // PoolFemale02 is the one entry among the four Pool names with its own key.
        Define("PoolFemale02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("PoolFemale02");
        });
        // NPCMale01, NPCMale02 and NPCMale03 each pass a key equal to their name. NPCMale04 and
        // NPCMale05 later share a single key.
        Define("NPCMale01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCMale01");
        });
        Define("NPCMale02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCMale02");
        });
        Define("NPCMale03", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCMale03");
        });
        // NPCFemale01 passes "NPCFemale02". So do NPCFemale02 through NPCFemale06, which puts six
        // names on one key. Changing that string in one entry splits that entry off from the other
        // five.
        Define("NPCFemale01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCFemale02");
        });
        // NPCLibrarian sits among the NPCFemale entries but passes its own "NPCLibrarian" key.
        Define("NPCLibrarian", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCLibrarian");
        });
        Define("NPCFemale02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCFemale02");
        });
        Define("NPCFemale03", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCFemale02");
        });
        Define("NPCFemale04", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCFemale02");
        });
        Define("NPCFemale05", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCFemale02");
        });
        Define("NPCFemale06", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCFemale02");
        });
        // NPCMale04 passes a key equal to its name. NPCMale05 below passes the same "NPCMale04"
        // string.
        Define("NPCMale04", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCMale04");
        });
        Define("NPCMale05", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPCMale04");
        });
        // DeadRat uses the NPC prefab path and its own key, not the "Prefabs/Characters/MobShort"
        // path that the Rat entries use.
        Define("DeadRat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("DeadRat");
        });
        // Scientist01 passes "MallMale" on the NPC path, as MallMale01 does. It is unrelated to
        // the ScientistChem, ScientistFire and other Scientist entries further down, which use the
        // Mob path and keys of their own.
        Define("Scientist01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("MallMale");
        });
        // GeneralStepanov passes a key equal to its name, with no bone call.
        Define("GeneralStepanov", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("GeneralStepanov");
        });
        // HospitalNurse is the third NPC entry to pass "MallMale".
        Define("HospitalNurse", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("MallMale");
        });
        // LynxGuard is the first entry on the "Prefabs/Characters/Mob" path. Entries on this path
        // may or may not add the Launch_Bone call, and the path alone does not decide it.
        Define("LynxGuard", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("LynxGuard");
        });
        Define("LynxWorker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("LynxWorker");
        });
        // LynxGunner is the first Mob-path entry with EnsureBoneExists("Launch_Bone"). LynxGuard
        // and LynxWorker above it have no bone call.
        Define("LynxGunner", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("LynxGunner");
            EnsureBoneExists("Launch_Bone");
        });
        // WeakLynxGuard passes "LynxGuard" on the same Mob path, so its body is call-for-call
        // identical to LynxGuard's.
        Define("WeakLynxGuard", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("LynxGuard");
        });
        // ThugMelee and ThugMelee2 pass separate keys, and neither calls EnsureBoneExists.
        Define("ThugMelee", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ThugMelee");
        });
        Define("ThugMelee2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ThugMelee2");
        });
        // ThugKnife and ThugKnife2 each pass their own key and both add the Launch_Bone call.
        Define("ThugKnife", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ThugKnife");
            EnsureBoneExists("Launch_Bone");
        });
        Define("ThugKnife2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ThugKnife2");
            EnsureBoneExists("Launch_Bone");
        });
        // ThugMolotov and ThugMolotovJumpDeath have separate keys, and both call
        // EnsureBoneExists("Launch_Bone") after the key.
        Define("ThugMolotov", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ThugMolotov");
            EnsureBoneExists("Launch_Bone");
        });
        Define("ThugMolotovJumpDeath", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ThugMolotovJumpDeath");
            EnsureBoneExists("Launch_Bone");
        });
        // Rat is the first of eight entries on "Prefabs/Characters/MobShort": Rat, WigRat, Rat2,
        // SpawnerBoxRat, GooPile, GooPile2, GoreSpider and GoreSpider2. None of them calls
        // EnsureBoneExists.
        Define("Rat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MobShort", false, null);
            Anim2DDef("Rat");
        });
        Define("WigRat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MobShort", false, null);
            Anim2DDef("WigRat");
        });
        // Rat2 passes "Rat" on the same path, so its calls match Rat's.
        Define("Rat2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MobShort", false, null);
            Anim2DDef("Rat");
        });
        // SpawnerBoxRat is a different string from SpawnerRatBox, defined much later. The two
        // entries differ in prefab path (MobShort here, Unit there) and in key.
        Define("SpawnerBoxRat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MobShort", false, null);
            Anim2DDef("SpawnerBoxRat");
        });
        // SuperThugMelee reuses the "ThugMelee" key but adds the Launch_Bone call that ThugMelee
        // does not make. Entries with the same key can therefore still differ in the bones they
        // ask for.
        Define("SuperThugMelee", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ThugMelee");
            EnsureBoneExists("Launch_Bone");
        });
        // RoachSwarm uses "Prefabs/World/NonInteractableObject" as its path while passing a key of
        // its own.
        Define("RoachSwarm", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("RoachSwarm");
        });
        // LucasProjectile is on "Prefabs/Characters/Unit", the path used by the largest run of
        // entries in this method.
        Define("LucasProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LucasProjectile");
        });
        // LucasProjectileCherryBomb begins the four-call pattern. After Base and Anim2DDef, it
        // calls EnsureBoneExists("FX") and then Attachment with the same "FX" string first. Seven
        // entries follow this pattern, and all of them pass false as Attachment's last argument.
        Define("LucasProjectileCherryBomb", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LucasProjectileCherryBomb");
            // The bone named here is exactly the string that the next line gives Attachment, so
            // the target bone has been through EnsureBoneExists before the attachment is declared.
            // Keep the two calls together and in this order.
            EnsureBoneExists("FX");
            // The second argument is a prefab path under "Prefabs/FX". This path is the only
            // difference between this entry and WillProjectile and SatansBabyProjectile below.
            Attachment("FX", "Prefabs/FX/FX_LucasBombTrail", false);
        });
        // WillProjectile passes the "LucasProjectileCherryBomb" key and the same FX bone, and
        // differs only in the trail prefab it attaches.
        Define("WillProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LucasProjectileCherryBomb");
            EnsureBoneExists("FX");
            Attachment("FX", "Prefabs/FX/FX_WillProjectileTrail", false);
        });
        // SatansBabyProjectile is the third entry on the "LucasProjectileCherryBomb" key, and
        // again only the Attachment prefab path changes.
        Define("SatansBabyProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LucasProjectileCherryBomb");
            EnsureBoneExists("FX");
            Attachment("FX", "Prefabs/FX/FX_SatansBabyProjectileTrail", false);
        });
        // IceCreamProjectile, KnifeProjectile and MolotovProjectile pass their own keys and attach
        // nothing, unlike the cherry-bomb-keyed entries above.
        Define("IceCreamProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("IceCreamProjectile");
        });
        // PromethiumProjectile has its own key and also attaches an FX prefab. It is the fourth
        // entry with the EnsureBoneExists("FX") and Attachment pair.
        Define("PromethiumProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("PromethiumProjectile");
            EnsureBoneExists("FX");
            Attachment("FX", "Prefabs/FX/FX_PromethiumVileTrail", false);
        });
        Define("KnifeProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("KnifeProjectile");
        });
        Define("MolotovProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MolotovProjectile");
        });
        // BulletProjectile is one of three entries whose Base path lies under "Prefabs/FX" rather
        // than "Prefabs/Characters" or "Prefabs/World". It is the only one of the three that also
        // passes an animation key.
        Define("BulletProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/FX/FXBulletProjectile", false, null);
            Anim2DDef("BulletProjectile");
        });
        // ScientistChemProjectile and ScientistFireProjectile each pass their own key.
        Define("ScientistChemProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ScientistChemProjectile");
        });
        Define("ScientistFireProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ScientistFireProjectile");
        });
        // ScientistElectricProjectile passes "ScientistFireProjectile", so its calls match
        // ScientistFireProjectile's apart from the Define name.
        Define("ScientistElectricProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ScientistFireProjectile");
        });
        // GrenadeProjectile passes "MolotovProjectile", the same key as MolotovProjectile above.
        Define("GrenadeProjectile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MolotovProjectile");
        });
        // MolotovFirePool calls only Base and makes no Anim2DDef call. Five entries stop after
        // Base: this one, PromethiumPool, AcidBubble, CamaroSmoke and InvisibleObject.
        Define("MolotovFirePool", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MolotovFirePool", false, null);
        });
        // PromethiumPool, like MolotovFirePool, has a Base path named after itself and no
        // animation key.
        Define("PromethiumPool", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/PromethiumPool", false, null);
        });
        // Shadow01, RatShadow01 and ProjectileShadow01 are the three entries on
        // "Prefabs/Characters/Shadow".
        Define("Shadow01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Shadow", false, null);
            Anim2DDef("Shadow01");
        });
        Define("RatShadow01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Shadow", false, null);
            Anim2DDef("RatShadow01");
        });
        // ProjectileShadow01 passes "RatShadow01", so two of the three Shadow-path entries share
        // one key.
        Define("ProjectileShadow01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Shadow", false, null);
            Anim2DDef("RatShadow01");
        });
        // The three entries on "Prefabs/Characters/SearchArea" each pass a key equal to their
        // name: Omni, Cone and Hemi.
        Define("SearchAreaOmni", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/SearchArea", false, null);
            Anim2DDef("SearchAreaOmni");
        });
        Define("SearchAreaCone", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/SearchArea", false, null);
            Anim2DDef("SearchAreaCone");
        });
        Define("SearchAreaHemi", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/SearchArea", false, null);
            Anim2DDef("SearchAreaHemi");
        });
        // Coins01 passes "Pickup.Idle", a key shared by a long run of Unit-path entries below.
        // Names passing this key differ from one another only in the Define name.
        Define("Coins01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Money01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // PowerUse01 attaches "Prefabs/FX/PowerPickup" to the FX bone after its "PowerUse" key.
        Define("PowerUse01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("PowerUse");
            EnsureBoneExists("FX");
            Attachment("FX", "Prefabs/FX/PowerPickup", false);
        });
        // HealthUse01 matches PowerUse01 call for call, except that the attached prefab is
        // "Prefabs/FX/HealthPickup".
        Define("HealthUse01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("PowerUse");
            EnsureBoneExists("FX");
            Attachment("FX", "Prefabs/FX/HealthPickup", false);
        });
        // DeskShort passes "Prop.Idle". That key is used on both the Unit and the
        // NonInteractableObject paths, so the prefab path and the key are chosen separately in
        // every entry.
        Define("DeskShort", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // The nine ConferenceTable entries (TopLeft, TopRight, Top, Left, Right, Middle,
        // BottomLeft, BottomRight, Bottom) all have the same body, with only the Define name
        // changing.
        Define("ConferenceTableTopLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ConferenceTableTopRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ConferenceTableTop", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ConferenceTableLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ConferenceTableRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ConferenceTableMiddle", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ConferenceTableBottomLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ConferenceTableBottomRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ConferenceTableBottom", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Pedestal", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // WeightRack and WeightRackEmpty use the NonInteractableObject path with "Prop.Idle", and
        // their calls are identical.
        Define("WeightRack", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WeightRackEmpty", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Toilet passes "Prop.IdleBroken", a key that recurs on many Unit-path entries below, such
        // as FireHydrant, Mailbox and the FlowerPot set.
        Define("Toilet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        // CamaroWheel is a NonInteractableObject-path entry with a key of its own.
        Define("CamaroWheel", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("CamaroWheel");
        });
        // TVStandBackwards uses the NonInteractableObject path and "Prop.Idle". The two TVStand
        // entries after it switch to the Unit path and powered keys.
        Define("TVStandBackwards", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // TVStand is the one entry in this method that passes "Prop.IdlePoweredBroken".
        Define("TVStand", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePoweredBroken");
        });
        // TVStandPowered passes "Prop.IdlePowered", the key later shared by the seven Funhouse
        // flag and light entries and several others.
        Define("TVStandPowered", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        // The four FunhouseEntrance entries (Main, MainExtra, Right, Left) have identical bodies
        // on the NonInteractableObject path.
        Define("FunhouseEntranceMain", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunhouseEntranceMainExtra", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunhouseEntranceRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunhouseEntranceLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // FunhouseEntrancePanelLeft and Right pass "Prop.Idle.Size1x2". ParkingBumper, PoolRailing
        // and DeadScientist pass the same key further down.
        Define("FunhouseEntrancePanelLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size1x2");
        });
        Define("FunhouseEntrancePanelRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size1x2");
        });
        // FunhouseBottomFlag starts a run of seven Unit-path entries passing "Prop.IdlePowered":
        // three Flags, three Lights and FunhousePoleLights.
        Define("FunhouseBottomFlag", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        Define("FunhouseMiddleFlag", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        Define("FunhouseTopFlag", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        Define("FunhouseBottomLights", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        Define("FunhouseMiddleLights", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        Define("FunhouseTopLights", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        Define("FunhousePoleLights", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        // Bathtub is the first entry on "Prefabs/Characters/Unit2", which here is paired with
        // "Prop.Idle.Size2". Bench and others later pass that same key on the plain Unit path.
        Define("Bathtub", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // RiftCannon is the one "Prefabs/Characters/Unit" entry that calls
        // EnsureBoneExists("Launch_Bone").
        Define("RiftCannon", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("RiftCannon");
            EnsureBoneExists("Launch_Bone");
        });
        // The five TrafficLight entries (two lights, the pole and two shadows) have identical
        // bodies on the Unit path.
        Define("TrafficLight1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrafficLight2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrafficLightPole", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrafficLightShadow1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrafficLightShadow2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ParkingBumper", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size1x2");
        });
        // FunhousePoleNoLights passes plain "Prop.Idle", unlike FunhousePoleLights above, which
        // passes "Prop.IdlePowered".
        Define("FunhousePoleNoLights", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PortoOccupied", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Weights uses the Unit2 path with "Prop.Idle.Size2", the same pairing as Bathtub.
        Define("Weights", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // WeightBench passes "Prop.Idle". The WeightBenchWithBar entry after it passes
        // "Prop.Idle.Size2x2" on the same Unit path.
        Define("WeightBench", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WeightBenchWithBar", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2x2");
        });
        Define("Showerhead", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("SaunaDial", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Slide", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // AirDuctStraight and AirDuctCorner both pass "AirDucts". TentacleSection further down
        // passes it too.
        Define("AirDuctStraight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("AirDucts");
        });
        Define("AirDuctCorner", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("AirDucts");
        });
        Define("ExerciseBike", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // The six CastleByers entries have identical bodies: Unit path and "Prop.Idle".
        Define("CastleByersThreeSticks", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("CastleByersFlag", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("CastleByersFourSticks", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("CastleByersOneStick", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("CastleByersSign1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("CastleByersSign2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // The three DebrisSmall and three DebrisMed entries all pass "Prop.Idle". Only DebrisLarge
        // differs, with "Prop.Idle.Size2x2".
        Define("DebrisSmall1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("DebrisSmall2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("DebrisSmall3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("DebrisMed1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("DebrisMed2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("DebrisMed3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("DebrisLarge", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2x2");
        });
        // StoreShelf1 through StoreShelf5 use the Unit2 path with "Prop.Idle.Size2", making five
        // identical bodies.
        Define("StoreShelf1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StoreShelf2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StoreShelf3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StoreShelf4", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StoreShelf5", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // The six MallStoreShelf Hat, Headphones and Books entries use the Unit path.
        // MallStoreShelf1 and 2, much later, use the NonInteractableObject path instead.
        Define("MallStoreShelfHat1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MallStoreShelfHat2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MallStoreShelfHeadphones", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MallStoreShelfBooks1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MallStoreShelfBooks2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MallStoreShelfBooks3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // GenericWindow1 starts a long run of window entries with identical bodies (Unit path,
        // "Prop.Idle"). Two of them break the run with their own keys.
        Define("GenericWindow1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("GenericWindow2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("GenericWindow3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowStore1Low", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowStore2Low", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowStore1Mid", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowStore2Mid", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowStore1Tall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowHouse", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowHouseMid", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowHouse2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // WindowHouseBarricaded and WindowBoardable are the two window entries that pass keys of
        // their own instead of "Prop.Idle".
        Define("WindowHouseBarricaded", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("WindowHouseBarricaded");
        });
        Define("WindowBoardable", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("WindowBoardable");
        });
        Define("WindowHouseWithHole", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowHouse2Mid", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowShed01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowShed02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowTownHall1Low", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowTownHall1Mid", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowTownHall2Low", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WindowTownHall2Mid", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Nightstand", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("NightstandNoLamp", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Ladder, PoolUmbrella and the three FairgroundEntrance entries share the
        // NonInteractableObject path and "Prop.Idle".
        Define("Ladder", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PoolUmbrella", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FairgroundEntrance", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FairgroundEntrancePoleL", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FairgroundEntrancePoleR", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // PoolRailing passes "Prop.Idle.Size1x2" on the NonInteractableObject path, while
        // LifeguardChair right after it passes plain "Prop.Idle".
        Define("PoolRailing", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size1x2");
        });
        Define("LifeguardChair", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // StreetSign and StopSign pass "Prop.Idle.NoFlip". The Sign entries near the posters reuse
        // that key, except SignTownHall.
        Define("StreetSign", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("StopSign", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("Vanity", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // FireHydrant passes "Prop.IdleBroken" on the Unit path, the same key as Toilet.
        Define("FireHydrant", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        // Bench passes "Prop.Idle.Size2" on the plain Unit path, where Bathtub pairs the same key
        // with Unit2.
        Define("Bench", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("LifesaverUp", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LifesaverFlat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ShoppingCart", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StoveYellow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StoveGreen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Wardrobe passes "LabChest". The LabChest, Stove and Refrigerator entries also pass it,
        // so four names share that key.
        Define("Wardrobe", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabChest");
        });
        Define("Recliner", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("KitchenSink", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("BathroomSink", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Boombox", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("BoomboxGround", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // FloorLamp and StuffedBird1 through 4 use the NonInteractableObject path with
        // "Prop.Idle", making five identical bodies.
        Define("FloorLamp", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StuffedBird1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StuffedBird2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StuffedBird3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StuffedBird4", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("CoffeeMaker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Bed passes "Prop.Idle.Size2x2". WeightBenchWithBar, DebrisLarge and PrometheumStorage
        // pass the same key.
        Define("Bed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2x2");
        });
        // CupOfCoffee passes "Prop.Idle.FPS10", and so does Coffee later. CoffeeNoSteam passes
        // plain "Prop.Idle".
        Define("CupOfCoffee", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.FPS10");
        });
        Define("Crowbar", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Medkit joins the "Pickup.Idle" entries on the Unit path.
        Define("Medkit", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // LabChest passes a key equal to its name, and that key is shared with Wardrobe, Stove and
        // Refrigerator. HackableChest, right after it, has its own key.
        Define("LabChest", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabChest");
        });
        Define("HackableChest", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("HackableChest");
        });
        // FallingCeilingTile1, 2 and 3 each pass their own numbered key. CeilingTile, after them,
        // passes "Prop.Idle".
        Define("FallingCeilingTile1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("FallingCeilingTile1");
        });
        Define("FallingCeilingTile2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("FallingCeilingTile2");
        });
        Define("FallingCeilingTile3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("FallingCeilingTile3");
        });
        Define("CeilingTile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // LabDoorFuse passes a key equal to its name, separate from the LabFuseBroken and Fuse
        // entries later on.
        Define("LabDoorFuse", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorFuse");
        });
        // ShakeMix through SoftPretzelNasty are five Unit-path entries passing "Pickup.Idle", all
        // with identical bodies.
        Define("ShakeMix", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("FancyShampoo", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("SpecialCone", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("SoftPretzel", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("SoftPretzelNasty", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // The three DoorwayMetalPanel entries each pass a key equal to their name on the
        // NonInteractableObject path.
        Define("DoorwayMetalPanelLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayMetalPanelLeft");
        });
        Define("DoorwayMetalPanelRightKeycardReader", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayMetalPanelRightKeycardReader");
        });
        Define("DoorwayMetalPanelRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayMetalPanelRight");
        });
        // LabDoorKeycard, LabDoorPressurePlate, LabDoorMetalBlood, LabDoorBoltCutter and
        // LabDoorUnlocked each pass their own name as the key. Later door entries reuse two of
        // these keys.
        Define("LabDoorKeycard", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorKeycard");
        });
        Define("LabDoorPressurePlate", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorPressurePlate");
        });
        Define("LabDoorMetalBlood", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorMetalBlood");
        });
        Define("LabDoorBoltCutter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorBoltCutter");
        });
        Define("LabDoorUnlocked", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        // JanitorDoor passes its own key, unlike most door entries after it.
        Define("JanitorDoor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("JanitorDoor");
        });
        // FenceGateDoor passes "LabDoorUnlocked". Counting the LabDoorUnlocked entry, 18 names
        // pass that key, among them BusinessDoor, the Generic, House and Wood doors, DoorRed and
        // the Funhouse doors.
        Define("FenceGateDoor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        // FenceGateDoorBoltCutter passes "LabDoorBoltCutter" and is the only entry besides
        // LabDoorBoltCutter that does.
        Define("FenceGateDoorBoltCutter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorBoltCutter");
        });
        Define("BusinessDoor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("StarcourtSideEntrance", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("FunhouseDoor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("GenericDoorWhite", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("GenericDoorBlue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("DoorGenericHouseWoodA", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("DoorGenericHouseWoodB", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("DoorGenericHouseWoodC", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("DoorGenericWoodA", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("DoorGenericWoodB", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("DoorGenericWoodC", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("DoorRed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("DoorRedWindow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("FunhouseDoorGreen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("FunhouseDoorRed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        Define("HouseDoor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorUnlocked");
        });
        // DoorwayWoodPanelLeft passes its own name as its key. Every later panel entry whose name
        // contains Left passes this same string.
        Define("DoorwayWoodPanelLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        // DoorwayTigerPanelLeft follows the panel rule: names containing Left pass
        // "DoorwayWoodPanelLeft", and names containing Right pass "DoorwayWoodPanelRight".
        Define("DoorwayTigerPanelLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        Define("DoorwayTigerPanelRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelRight");
        });
        // DoorwayTigerTop is the one entry on "Prefabs/World/NonInteractableObjectForeground". Its
        // name contains neither Left nor Right, and it passes the Left panel key.
        Define("DoorwayTigerTop", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObjectForeground", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        Define("FunhouseDoorPanelLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        Define("DoorwayBusinessPanelLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        Define("FunhouseDoorPanelRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelRight");
        });
        Define("FunhouseDoorPanelLeftYellow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        Define("FunhouseDoorPanelRightYellow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelRight");
        });
        Define("FunhouseDoorPanelLeftGreen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        Define("FunhouseDoorPanelRightGreen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelRight");
        });
        Define("DoorwayBusinessPanelRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelRight");
        });
        Define("DoorwayBusinessPanelLeft2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        Define("DoorwayBusinessPanelRight2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelRight");
        });
        Define("DoorwayHousePanelLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelLeft");
        });
        Define("DoorwayHousePanelRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelRight");
        });
        // The DoorwayWoodPanelRight entry comes after seven other entries that already pass
        // "DoorwayWoodPanelRight" as their key. Define order and key strings are independent, so
        // this placement does not affect those entries' arguments.
        Define("DoorwayWoodPanelRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("DoorwayWoodPanelRight");
        });
        // FenceGateRight and FenceGateLeft use the NonInteractableObject path, while FenceWall
        // after them is on the Unit path. All three pass "Prop.Idle".
        Define("FenceGateRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FenceGateLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FenceWall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // LabDoorSwitch passes its own key on the Unit path.
        Define("LabDoorSwitch", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabDoorSwitch");
        });
        // Keycard and the three KeycardMall01, KeycardLab01 and KeycardScoops01 entries pass
        // "Pickup.Idle", so their bodies match.
        Define("Keycard", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("KeycardMall01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("KeycardLab01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("KeycardScoops01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // FloppyDisk begins a long stretch of Unit-path entries that pass "Pickup.Idle". Within
        // that stretch only the Define name changes.
        Define("FloppyDisk", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CassetteTape", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Folder", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CPRDummy", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Dough", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Fish", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("HotFudge", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("IceCreamScoop", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("LeatherGloves", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("MotorOil", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("RomanCandle", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TinFoil", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // TriggerButton and HackableButton each pass their own name as the key on the Unit path.
        Define("TriggerButton", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("TriggerButton");
        });
        Define("HackableButton", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("HackableButton");
        });
        // TriggerButtonToggle is the first of seven entries on "Prefabs/Characters/UnitBox". The
        // others are the three ToggleSwitch entries, PowerBreaker, Lighter and Umbrella.
        Define("TriggerButtonToggle", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitBox", false, null);
            Anim2DDef("TriggerButtonToggle");
        });
        // ToggleSwitchAlarm, ToggleSwitchBlue and ToggleSwitchRed all pass "ToggleSwitch", a key
        // that no entry uses as its Define name.
        Define("ToggleSwitchAlarm", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitBox", false, null);
            Anim2DDef("ToggleSwitch");
        });
        Define("ToggleSwitchBlue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitBox", false, null);
            Anim2DDef("ToggleSwitch");
        });
        Define("ToggleSwitchRed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitBox", false, null);
            Anim2DDef("ToggleSwitch");
        });
        // LabFuseBroken passes its own key on the Unit path, while Fuse further down passes
        // "Pickup.Idle".
        Define("LabFuseBroken", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabFuseBroken");
        });
        // PowerBreaker uses the UnitBox path and its own key.
        Define("PowerBreaker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitBox", false, null);
            Anim2DDef("PowerBreaker");
        });
        // Barrel passes "Prop.IdleHit", and RussianBaseBarrel passes it too. PushableBarrel, two
        // entries down, passes a different key.
        Define("Barrel", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleHit");
        });
        // Mailbox passes "Prop.IdleBroken", matching Toilet and FireHydrant.
        Define("Mailbox", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        // PushableBarrel is the one entry that passes "Prop.IdleFakeBroken".
        Define("PushableBarrel", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleFakeBroken");
        });
        // TentacleSection passes "AirDucts", the key of the two AirDuct entries, so all three
        // share it.
        Define("TentacleSection", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("AirDucts");
        });
        // PressurePlate and PressurePlateVGA each pass their own key on the NonInteractableObject
        // path.
        Define("PressurePlate", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("PressurePlate");
        });
        Define("PressurePlateVGA", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("PressurePlateVGA");
        });
        Define("Fuse", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // LaserEmitter and LaserBeam each pass their own key on the NonInteractableObject path.
        Define("LaserEmitter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("LaserEmitter");
        });
        Define("LaserBeam", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("LaserBeam");
        });
        Define("Gauze", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("MedicalTape", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Fertilizer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Bandage", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Sulfur", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("PingPongBall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketProtectiveGloves", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("OvenMitt", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // Lighter passes "Pickup.Idle" like its neighbours but uses the UnitBox path rather than
        // Unit, so it is not interchangeable with them.
        Define("Lighter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitBox", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("GardenGnome", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("DriscollsPurse", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("InGameKeyGold", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("InGameKeySilver", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("DuctTape", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("WireSpool", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("RubbingAlcohol", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("MiniTorch", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // Umbrella is the second "Pickup.Idle" entry on the UnitBox path, after Lighter.
        Define("Umbrella", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitBox", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("GroundCoffee", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Sugar", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CoffeeFilter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("PearlNecklace", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("BikeHelmet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CattleProd", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketMyLightningPoker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("ArmoredHelm", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Battery", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("SparkPlug", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Nails", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("ElevenItem2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("ElevenItem3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("FairgroundTicket", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("ElasticBand", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("SpikedBat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("WillTheWiseMikeManual", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CharmBracelet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CandyBar", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketBodyArmor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketHotFoot", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Sneakers", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("GardenRake", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("LargeMagnet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("SuperGlue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("WindowCleaner", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Defibrillator", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("DrenchedShirt", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("WalkieTalkie", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("RussianScientistBadge", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("MetalTube", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Stunner", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketHitpoints1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketBaseDamage1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketMoveSpeed1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketEvilEye", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketJaws", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketChildsPlay", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketMachoMen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketPromethiumPelter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // MallEscalatorBottom and MallEscalatorTop each pass their own name as the key on the
        // NonInteractableObject path.
        Define("MallEscalatorBottom", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("MallEscalatorBottom");
        });
        Define("MallEscalatorTop", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("MallEscalatorTop");
        });
        // MallBench passes "Prop.Idle.Size2" on the plain Unit path, as Bench does.
        Define("MallBench", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // MallChair has its own key on the NonInteractableObject path, while HouseChair after it
        // has its own key on the Unit path.
        Define("MallChair", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("MallChair");
        });
        Define("HouseChair", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("HouseChair");
        });
        // HouseTable passes "Prop.IdleBroken" on the Unit path.
        Define("HouseTable", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        // MallTable passes the same "Prop.IdleBroken" key as HouseTable but on the
        // NonInteractableObject path.
        Define("MallTable", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        // MallGarbageCan passes its own key, while MallPlanter after it uses "Prop.Idle".
        Define("MallGarbageCan", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MallGarbageCan");
        });
        Define("MallPlanter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // The three Rope entries and RopeStand share the Unit path and "Prop.Idle".
        Define("RopeDiagonal", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("RopeHorizontal", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("RopeVertical", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("RopeStand", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // StarcourtFountain passes its own name as the key, and StarcourtFountainDark reuses that
        // key. StarcourtFountainBroken is the one entry passing "Prop.Idle.Size3x3".
        Define("StarcourtFountain", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("StarcourtFountain");
        });
        Define("StarcourtFountainBroken", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size3x3");
        });
        Define("StarcourtFountainDark", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("StarcourtFountain");
        });
        // StarcourtPretzelStore through StarcourtWinSign are five Unit-path entries with identical
        // "Prop.Idle" bodies.
        Define("StarcourtPretzelStore", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("HawkinsHeroes", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StarcourtRoof", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StarcourtSaleSign", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StarcourtSideEntranceHang", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StarcourtWinSign", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // MallPlanterBox and MallPlanterBoxLarge pass their own keys on the Unit path.
        // MallPlanterBoxLong switches to Unit2.
        Define("MallPlanterBox", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MallPlanterBox");
        });
        Define("MallPlanterBoxLarge", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MallPlanterBoxLarge");
        });
        // GrigoriBarricade later passes this same "MallPlanterBoxLong" key, but on the plain Unit
        // path.
        Define("MallPlanterBoxLong", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("MallPlanterBoxLong");
        });
        Define("FoodCourtBurger", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // ShowerPanel uses the NonInteractableObject path with "Prop.Idle", while SodaCup and
        // ScoopsSundae after it use the Unit path.
        Define("ShowerPanel", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("SodaCup", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ScoopsSundae", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // StorageShelf01 through StorageShelf06 repeat the StoreShelf pairing of the Unit2 path
        // with "Prop.Idle.Size2".
        Define("StorageShelf01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StorageShelf02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StorageShelf03", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StorageShelf04", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StorageShelf05", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("StorageShelf06", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // The seven ShippingPalette entries and the two ShippingPaletteBox entries all pass
        // "ShippingPalettes", nine names sharing one key.
        Define("ShippingPalette01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        Define("ShippingPalette02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        Define("ShippingPalette03", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        Define("ShippingPalette04", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        Define("ShippingPalette05", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        Define("ShippingPalette06", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        Define("ShippingPalette07", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        Define("ShippingPaletteBox01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        Define("ShippingPaletteBox02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShippingPalettes");
        });
        // LabComputer01, 02 and 03 pass "LabComputer", a key without the number.
        Define("LabComputer01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabComputer");
        });
        Define("LabComputer02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabComputer");
        });
        Define("LabComputer03", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabComputer");
        });
        // DeskLong is on "Prefabs/World/NonInteractableObject2". Every entry on that path passes
        // either "Prop.Idle.Size2" or "Prop.Idle.Size2x4".
        Define("DeskLong", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // CoffeeTable and CoffeeTableDark pass "Prop.Idle.Size2" on the plain
        // NonInteractableObject path.
        Define("CoffeeTable", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("CoffeeTableDark", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // DeskLongFlipped passes the same key as DeskLong but uses NonInteractableObject without
        // the 2.
        Define("DeskLongFlipped", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // The four Couch entries share NonInteractableObject2 and "Prop.Idle.Size2".
        Define("CouchTan", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("CouchRed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("CouchBlue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("CouchPatterned", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // Gurney and HospitalBed pass the same key, but Gurney uses NonInteractableObject and
        // HospitalBed uses NonInteractableObject2.
        Define("Gurney", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("HospitalBed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // Lamppost and LamppostFlowers have identical bodies on the NonInteractableObject path.
        Define("Lamppost", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LamppostFlowers", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // VendingMachine and RefrigeratorConvo pass "Prop.Idle" on the Unit path.
        // RefrigeratorConvo is a separate entry from Refrigerator, which passes "LabChest".
        Define("VendingMachine", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("RefrigeratorConvo", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // MallDirectory passes "Prop.Idle.Size2" on the Unit path.
        Define("MallDirectory", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // MusicalHorse passes its own name as the key.
        Define("MusicalHorse", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MusicalHorse");
        });
        // DirectoryNeon is the one entry passing "Prop.IdleBroken.Size2".
        Define("DirectoryNeon", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken.Size2");
        });
        // ShoppingBag01, 02 and 03 pass "ShoppingBag", a key without the number.
        Define("ShoppingBag01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShoppingBag");
        });
        Define("ShoppingBag02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShoppingBag");
        });
        Define("ShoppingBag03", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ShoppingBag");
        });
        Define("MallPillar", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // MallStoreShelf1 and MallStoreShelf2 use the NonInteractableObject path, unlike the
        // MallStoreShelfHat and Books entries on Unit.
        Define("MallStoreShelf1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MallStoreShelf2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // MallRegisterCounter passes "Prop.Idle.Size2" on the NonInteractableObject path.
        Define("MallRegisterCounter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("TownHallColumn", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // The three LabWallConsoleDesk entries (Left, Middle, Right) have identical bodies and are
        // distinct from the LabWallconsole01 and 02 entries.
        Define("LabWallConsoleDeskLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LabWallConsoleDeskMiddle", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LabWallConsoleDeskRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // SecurityTV passes "Prop.IdlePowered" on the NonInteractableObject path, while the
        // powered Funhouse entries use Unit.
        Define("SecurityTV", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        // SecurityCamera and SecurityCameraZone each pass their own name as the key.
        Define("SecurityCamera", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("SecurityCamera");
        });
        Define("SecurityCameraZone", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("SecurityCameraZone");
        });
        Define("Lamp", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // ConvertibleYellow starts the six car entries, all of which pass "Prop.Idle.Size2x4".
        // Four of them use NonInteractableObject2, and the two directly after the convertibles use
        // NonInteractableObject.
        Define("ConvertibleYellow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2x4");
        });
        Define("ConvertibleRed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2x4");
        });
        Define("Camaro", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2x4");
        });
        Define("CamaroBroken", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2x4");
        });
        Define("CarGreen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2x4");
        });
        Define("CarWhite", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2x4");
        });
        Define("CarBlue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2x4");
        });
        // PaperStack uses the NonInteractableObject path, while PaperStackNotebook uses Unit. Both
        // pass "Prop.Idle".
        Define("PaperStack", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PaperStackNotebook", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Coffee passes "Prop.Idle.FPS10" like CupOfCoffee. SugarBowl and CoffeeNoSteam pass
        // "Prop.Idle".
        Define("Coffee", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.FPS10");
        });
        Define("SugarBowl", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("CoffeeNoSteam", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // The four FlowerPot entries pass "Prop.IdleBroken", while the four FlowerWall entries
        // after them pass "Prop.Idle".
        Define("FlowerPotRed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("FlowerPotBlue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("FlowerPotYellow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("FlowerPotViolet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("FlowerWallViolet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FlowerWallYellow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FlowerWallRed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FlowerWallBlue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Ashtray passes its own name as the key on the NonInteractableObject path.
        Define("Ashtray", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Ashtray");
        });
        // EmergencyLight passes its own name as the key on the Unit path.
        Define("EmergencyLight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("EmergencyLight");
        });
        // LabLocker begins a run of six Unit-path entries passing "Prop.IdleBroken": LabLocker,
        // ShowerCurtain, PortoPotty, LockerDouble, Bush and PottedPlantDead.
        Define("LabLocker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("ShowerCurtain", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("PortoPotty", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("LockerDouble", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("Bush", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("PottedPlantDead", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        // ParkingMeter and FunhouseClownTrashcan each pass their own name as the key.
        Define("ParkingMeter", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ParkingMeter");
        });
        Define("FunhouseClownTrashcan", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("FunhouseClownTrashcan");
        });
        // BankerBox and BankerBoxOpen both pass "Prop.IdleFakeHit", and no other entry does.
        Define("BankerBox", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleFakeHit");
        });
        Define("BankerBoxOpen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleFakeHit");
        });
        // FilingCabinet uses the Unit path, while FilingCabinetOpen uses NonInteractableObject.
        // Each passes its own name as the key.
        Define("FilingCabinet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("FilingCabinet");
        });
        Define("FilingCabinetOpen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("FilingCabinetOpen");
        });
        // LabWallconsole01 and 02 pass "LabWallConsole" with a capital C, unlike their Define
        // names. RussianBaseRedSconce later passes it as well.
        Define("LabWallconsole01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabWallConsole");
        });
        // DeathstarPanel passes "Prop.Idle.Size2" on the Unit path.
        Define("DeathstarPanel", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("LabWallconsole02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabWallConsole");
        });
        // LabMainframePowered passes "LabWallConsole2x1", which no other entry passes.
        Define("LabMainframePowered", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabWallConsole2x1");
        });
        // Flagpole passes its own key, while Tree after it passes "Prop.Idle". Both are on
        // NonInteractableObject.
        Define("Flagpole", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Flagpole");
        });
        Define("Tree", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Bucket01, Bucket02, MopBucket and the two LabMopBloody entries have identical Unit-path
        // "Prop.Idle" bodies.
        Define("Bucket01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Bucket02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MopBucket", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LabMopBloody01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LabMopBloody02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // DeadScientist passes "Prop.Idle.Size1x2" on the Unit path, a key otherwise mostly used
        // on NonInteractableObject entries.
        Define("DeadScientist", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size1x2");
        });
        // Pushbroom uses the NonInteractableObject path, while the Rag entry after it uses Unit.
        Define("Pushbroom", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Rag starts a run of Unit-path entries that pass "Prop.Idle" rather than "Pickup.Idle".
        // This run is separate from the Pickup stretch above.
        Define("Rag", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PocketKnife", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Promethium", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WoodPlank", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Whetstone", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("SmellingSalts", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LawnDarts", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Hammer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ChewingGum", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ChickenWire", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MetalChain", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("BrunetteWig", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Binoculars", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("StarcourtBlackFix", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // OxygenTank passes its own name as the key on the Unit path.
        Define("OxygenTank", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("OxygenTank");
        });
        Define("ElectricTransformer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // CrankMachine and CrankMachineCranked have identical bodies, and only the Define name
        // distinguishes them.
        Define("CrankMachine", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("CrankMachineCranked", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // SickRat uses the Unit path with its own key, unlike the Rat entries on MobShort.
        Define("SickRat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("SickRat");
        });
        Define("BoulderCrack", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // GenericItem passes its own name as the key.
        Define("GenericItem", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("GenericItem");
        });
        // MovingBox01 and 02 pass "MovingBox". The two MovingBoxStacked entries pass
        // "MovingBoxStacked".
        Define("MovingBox01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MovingBox");
        });
        Define("MovingBox02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MovingBox");
        });
        Define("MovingBoxStacked01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MovingBoxStacked");
        });
        Define("MovingBoxStacked02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MovingBoxStacked");
        });
        // LeafPile01 passes its full name, number included, as the key.
        Define("LeafPile01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LeafPile01");
        });
        // Sewer uses the NonInteractableObject path, while SewerGrate and WaterPuddles after it
        // use Unit. All three pass "Prop.Idle".
        Define("Sewer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("SewerGrate", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WaterPuddles", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // FakeFunhouseWall and FakeRussianConcreteWall have identical Unit-path "Prop.Idle"
        // bodies.
        Define("FakeFunhouseWall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FakeRussianConcreteWall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // ToyRobot is the seventh and last entry with the EnsureBoneExists("FX") and Attachment
        // pair. It attaches "Prefabs/FX/FX_ToyRobotSparks".
        Define("ToyRobot", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("ToyRobot");
            EnsureBoneExists("FX");
            Attachment("FX", "Prefabs/FX/FX_ToyRobotSparks", false);
        });
        // LabBookcase pairs the Unit2 path with "Prop.Idle.Size2".
        Define("LabBookcase", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // The three PunchingBag entries pass "Prop.IdleBroken" and differ only by name.
        Define("PunchingBagRed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("PunchingBagYellow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("PunchingBagGreen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        // LabBookcaseEmpty uses the NonInteractableObject path, while LabBookcaseBooks, Lamp and
        // VHS use Unit. All four pass "Prop.Idle.Size2".
        Define("LabBookcaseEmpty", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("LabBookcaseBooks", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("LabBookcaseLamp", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("LabBookcaseVHS", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // Vent passes its own name as the key.
        Define("Vent", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Vent");
        });
        // LargeGarbageBinOpen and LargeGarbageBinClosed have identical NonInteractableObject
        // bodies.
        Define("LargeGarbageBinOpen", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LargeGarbageBinClosed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // LabExitDoorLeft and LabExitDoorRight each pass their own name as the key.
        Define("LabExitDoorLeft", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("LabExitDoorLeft");
        });
        Define("LabExitDoorRight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("LabExitDoorRight");
        });
        Define("IntercomMic", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // HawkinsMiddleSchoolPoster passes "Prop.Idle.ArtFlip". PosterSovietFlag is the only other
        // entry that does.
        Define("HawkinsMiddleSchoolPoster", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.ArtFlip");
        });
        Define("PosterScience", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // FootprintsBloody and FootprintsWet pass "Prop.IdleTurnable", as do ExitMarker and
        // BearStatue later.
        Define("FootprintsBloody", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleTurnable");
        });
        Define("FootprintsWet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleTurnable");
        });
        Define("PosterRainbowBall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // PosterClown and the four FunPoster entries use NonInteractableObject, while
        // FunClownFace1 and 2 use Unit.
        Define("PosterClown", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunPosterLion", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunPosterTiger", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunPosterSeal", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunPosterClown", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunClownFace1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunClownFace2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // HospitalSign passes "Prop.Idle.NoFlip", as most of the Sign entries below do.
        Define("HospitalSign", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("SignElectronicsStore", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("SignPizzaStore", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("SignNewspaper", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        // SignTownHall passes "Prop.Idle.Size2" instead of the "Prop.Idle.NoFlip" key its
        // neighbouring Sign entries use.
        Define("SignTownHall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        Define("SignFlowers", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("SignHunting", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("SignHardwareStore", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("SignPamsStore", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        Define("SignHawkinsPool", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        // The two FunhouseWallLights entries, the three Payphone entries and the three
        // HospitalXray entries all share NonInteractableObject with "Prop.Idle".
        Define("FunhouseWallLightsLong", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FunhouseWallLightsSmall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Payphone1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Payphone2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Payphone3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("HospitalXray", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("HospitalXray2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("HospitalXray3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // MallStorePosterPong through PosterAnatomy are Unit-path "Prop.Idle" entries.
        Define("MallStorePosterPong", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MallStorePosterRead", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterPictureFrameBig", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterPictureFrameSmall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterAnatomy", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterLevis1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterLevis2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterLevis3", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterLevis4", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterLevisBig", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // PosterCorkboard and PosterRadar use the Unit path with "Prop.Idle".
        Define("PosterCorkboard", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterRadar", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("PosterSovietFlag", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.ArtFlip");
        });
        // AcidBubble has only Base, with a path under "Prefabs/FX", and makes no Anim2DDef call.
        Define("AcidBubble", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/FX/FX_AcidGas", false, null);
        });
        // CamaroSmoke likewise has only a Base call on an FX path, making it the third of the
        // three FX-path entries.
        Define("CamaroSmoke", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/FX/FX_CamaroCrashSmoke", false, null);
        });
        // LabEnterFx passes its own key on the NonInteractableObject path rather than an FX path.
        Define("LabEnterFx", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("LabEnterFx");
        });
        // OfficeChair passes its own name as the key on the Unit path.
        Define("OfficeChair", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("OfficeChair");
        });
        // LabStairwellDown and LabStairwellUp use NonInteractableObject, while LabRiftFloor and
        // LabRiftWall use Unit. All four pass "Prop.Idle".
        Define("LabStairwellDown", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LabStairwellUp", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LabRiftFloor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LabRiftWall", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Phone", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Microwave", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // DeskPhone passes "Prop.IdlePowered", while Phone, Microwave and WallPhone around it pass
        // "Prop.Idle".
        Define("DeskPhone", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        Define("WallPhone", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // Beachball passes "Prop.IdleBroken" on the Unit path.
        Define("Beachball", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        // PoolLoungeChair uses NonInteractableObject2 with "Prop.Idle.Size2".
        Define("PoolLoungeChair", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject2", false, null);
            Anim2DDef("Prop.Idle.Size2");
        });
        // CraftingStation passes "Prop.IdlePowered" on the Unit path.
        Define("CraftingStation", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        // ExitMarker passes "Prop.IdleTurnable", the key shared with the two Footprints entries
        // and BearStatue.
        Define("ExitMarker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleTurnable");
        });
        // HelperArrow passes its own name as the key.
        Define("HelperArrow", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("HelperArrow");
        });
        // QuestMarker and SideQuestMarker are the two entries on "Prefabs/Characters/Foreground",
        // and the two passing "Prop.Idle.FPS4".
        Define("QuestMarker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Foreground", false, null);
            Anim2DDef("Prop.Idle.FPS4");
        });
        Define("SideQuestMarker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Foreground", false, null);
            Anim2DDef("Prop.Idle.FPS4");
        });
        Define("BearStatue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleTurnable");
        });
        // RatStatue passes "Prop.IdleTurnableRat", and RatStatueTurnable passes
        // "Prop.IdleTurnableRat2". These two strings differ, so the entries do not share a key.
        Define("RatStatue", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleTurnableRat");
        });
        Define("RatStatueTurnable", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleTurnableRat2");
        });
        // GrandfatherClock is the one entry passing "Prop.IdleTurnableGrandfatherClock".
        Define("GrandfatherClock", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleTurnableGrandfatherClock");
        });
        // MooseHead passes "Prop.MooseHead", a Prop-prefixed key that is not an Idle variant.
        Define("MooseHead", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.MooseHead");
        });
        // Stove and Refrigerator pass "LabChest", joining Wardrobe and LabChest on that key.
        // StoveYellow and StoveGreen pass "Prop.Idle".
        Define("Stove", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabChest");
        });
        Define("Refrigerator", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabChest");
        });
        // CabinAmbushTentacleVertical uses the Unit path. The two Horizontal entries later use
        // UnitPolygonal.
        Define("CabinAmbushTentacleVertical", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("CabinAmbushTentacleVertical");
        });
        // SpawnerRatBox uses the Unit path with its own key. It is separate from the MobShort
        // entry SpawnerBoxRat.
        Define("SpawnerRatBox", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("SpawnerRatBox");
        });
        // EnemyDoor and TapIndicator each pass their own name as the key on the
        // NonInteractableObject path.
        Define("EnemyDoor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("EnemyDoor");
        });
        Define("TapIndicator", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("TapIndicator");
        });
        // CinematicMarker passes the string "LabBookcase", which the LabBookcase entry itself does
        // not pass (it passes "Prop.Idle.Size2"). No other entry passes it either.
        Define("CinematicMarker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabBookcase");
        });
        // InvisibleObject calls only Base, on NonInteractableObject, and is the fifth entry
        // without an animation key.
        Define("InvisibleObject", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
        });
        // Kline passes "NPC.Walk", like HeatherSwimsuit. Bruce, MisterMelvald and Tom after it
        // pass "NPC.Idle".
        Define("Kline", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPC.Walk");
        });
        Define("Bruce", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPC.Idle");
        });
        Define("MisterMelvald", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPC.Idle");
        });
        Define("Tom", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPC.Idle");
        });
        // BillyFlayed and BillySaunaFlayed use the Mob path, each with its own name as the key.
        Define("BillyFlayed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("BillyFlayed");
        });
        Define("BillySaunaFlayed", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("BillySaunaFlayed");
        });
        // FlayedRat is the first of four entries on "Prefabs/Characters/Character". The others are
        // ShadowMonster, ShadowMonsterHead and SatansBabyLauncher.
        Define("FlayedRat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Character", false, null);
            Anim2DDef("FlayedRat");
        });
        // FlayedRat2 is the one entry whose Base path is "Prefabs/Characters/FlayedRat2". It
        // passes its own name as the key.
        Define("FlayedRat2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/FlayedRat2", false, null);
            Anim2DDef("FlayedRat2");
        });
        // FlayedMale passes a key equal to its name, and FlayedTom and FlayedBruce pass the same
        // "FlayedMale" string. FlayedFemale has its own key.
        Define("FlayedMale", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("FlayedMale");
        });
        Define("FlayedFemale", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("FlayedFemale");
        });
        Define("FlayedTom", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("FlayedMale");
        });
        Define("FlayedBruce", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("FlayedMale");
        });
        // FlayedMrsDriscoll and FlayedGrannyPerkins use the Mob path, each with its own name as
        // the key.
        Define("FlayedMrsDriscoll", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("FlayedMrsDriscoll");
        });
        Define("FlayedGrannyPerkins", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("FlayedGrannyPerkins");
        });
        // GooPile and GooPile2 both pass "GooPile" on the MobShort path.
        Define("GooPile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MobShort", false, null);
            Anim2DDef("GooPile");
        });
        Define("GooPile2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MobShort", false, null);
            Anim2DDef("GooPile");
        });
        // GoreSpider and GoreSpider2 both pass "GoreSpider" on the MobShort path.
        Define("GoreSpider", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MobShort", false, null);
            Anim2DDef("GoreSpider");
        });
        Define("GoreSpider2", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/MobShort", false, null);
            Anim2DDef("GoreSpider");
        });
        // TomBruceMonster passes its own key on the Mob path, with no bone call.
        Define("TomBruceMonster", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("TomBruceMonster");
        });
        // CabinAmbushTentacleHorizontal and its Fast variant are the two
        // "Prefabs/Characters/UnitPolygonal" entries. Both pass the same key, so their calls are
        // identical.
        Define("CabinAmbushTentacleHorizontal", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitPolygonal", false, null);
            Anim2DDef("CabinAmbushTentacleHorizontal");
        });
        Define("CabinAmbushTentacleHorizontalFast", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/UnitPolygonal", false, null);
            Anim2DDef("CabinAmbushTentacleHorizontal");
        });
        // ShadowMonster uses the Character path without a bone call, while ShadowMonsterHead after
        // it adds Launch_Bone.
        Define("ShadowMonster", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Character", false, null);
            Anim2DDef("ShadowMonster");
        });
        // ShadowMonsterHead is the first of the two Character-path entries with
        // EnsureBoneExists("Launch_Bone").
        Define("ShadowMonsterHead", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Character", false, null);
            Anim2DDef("ShadowMonsterHead");
            EnsureBoneExists("Launch_Bone");
        });
        // SatansBabyLauncher is the second Character-path entry with the Launch_Bone call.
        Define("SatansBabyLauncher", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Character", false, null);
            Anim2DDef("SatansBabyLauncher");
            EnsureBoneExists("Launch_Bone");
        });
        // SatansBabyAlphaStrike uses the Unit path and its own key, with no bone call.
        Define("SatansBabyAlphaStrike", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("SatansBabyAlphaStrike");
        });
        Define("Ivan", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("NPC.Idle");
        });
        // AlexeiEscort passes its own key on the NPC path, unlike Ivan before it, which passes
        // "NPC.Idle".
        Define("AlexeiEscort", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/NPC", false, null);
            Anim2DDef("AlexeiEscort");
        });
        // Grigori is a Mob-path entry with its own key and the Launch_Bone call.
        Define("Grigori", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("Grigori");
            EnsureBoneExists("Launch_Bone");
        });
        // SovietGuard has no bone call, while SovietGunner and SovietGrenadier after it both add
        // Launch_Bone.
        Define("SovietGuard", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("SovietGuard");
        });
        Define("SovietGunner", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("SovietGunner");
            EnsureBoneExists("Launch_Bone");
        });
        Define("SovietGrenadier", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("SovietGrenadier");
            EnsureBoneExists("Launch_Bone");
        });
        // The four Scientist entries (Chem, Fire, Electric, Prometheum) and the three Hazmat
        // entries each pass their own name as the key. All seven call
        // EnsureBoneExists("Launch_Bone").
        Define("ScientistChem", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ScientistChem");
            EnsureBoneExists("Launch_Bone");
        });
        Define("ScientistFire", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ScientistFire");
            EnsureBoneExists("Launch_Bone");
        });
        Define("ScientistElectric", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ScientistElectric");
            EnsureBoneExists("Launch_Bone");
        });
        Define("ScientistPrometheum", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("ScientistPrometheum");
            EnsureBoneExists("Launch_Bone");
        });
        Define("HazmatChem", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("HazmatChem");
            EnsureBoneExists("Launch_Bone");
        });
        Define("HazmatFire", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("HazmatFire");
            EnsureBoneExists("Launch_Bone");
        });
        Define("HazmatElectric", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Mob", false, null);
            Anim2DDef("HazmatElectric");
            EnsureBoneExists("Launch_Bone");
        });
        // Cerebro passes its own key. CerebroAntenna and the three CerebroPart entries pass
        // "Pickup.Idle".
        Define("Cerebro", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Cerebro");
        });
        Define("CerebroAntenna", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CerebroPart01", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CerebroPart02", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CerebroPart03", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // RussianPhrase, RussianPhraseTranslated and RussianEnglishDictionary have identical
        // Unit-path "Pickup.Idle" bodies.
        Define("RussianPhrase", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("RussianPhraseTranslated", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("RussianEnglishDictionary", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // RussianBaseAlarmLight is the one entry that passes "Prop.ReactToAlarm".
        Define("RussianBaseAlarmLight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.ReactToAlarm");
        });
        // RussianBaseLightPedestal passes "Prop.IdlePowered" on the Unit path.
        Define("RussianBaseLightPedestal", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdlePowered");
        });
        // RussianBaseMiniTruck and RussianBaseMiniTruckRobin use the Unit2 path with
        // "Prop.Idle.Size2x3", and no other entry passes that key.
        Define("RussianBaseMiniTruck", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2x3");
        });
        Define("RussianBaseMiniTruckRobin", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit2", false, null);
            Anim2DDef("Prop.Idle.Size2x3");
        });
        // The three RussianBaseSciFiWallPanel entries (Bottom, Middle, Top) have identical
        // NonInteractableObject bodies.
        Define("RussianBaseSciFiWallPanelBottom", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("RussianBaseSciFiWallPanelMiddle", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("RussianBaseSciFiWallPanelTop", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // RussianBaseRedSconce passes "LabWallConsole", the key of LabWallconsole01 and 02.
        Define("RussianBaseRedSconce", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("LabWallConsole");
        });
        // RussianBaseChemicalTank passes "Prop.Idle.NoFlip" on the NonInteractableObject path.
        Define("RussianBaseChemicalTank", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.NoFlip");
        });
        // PrometheumStorage passes "Prop.Idle.Size2x2" on NonInteractableObject, while the other
        // Size2x2 entries use Unit.
        Define("PrometheumStorage", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle.Size2x2");
        });
        // RussianBaseLocker passes "Prop.IdleBroken", and RussianBaseBarrel passes "Prop.IdleHit",
        // matching Barrel.
        Define("RussianBaseLocker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleBroken");
        });
        Define("RussianBaseBarrel", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.IdleHit");
        });
        Define("RussianBaseKeyPedestal", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // RussianBaseSciFiComputer is the one entry passing "Prop.Idle.Size1x3".
        Define("RussianBaseSciFiComputer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle.Size1x3");
        });
        Define("RussianBaseTortureChair", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/World/NonInteractableObject", false, null);
            Anim2DDef("Prop.Idle");
        });
        // GrigoriBarricade passes "MallPlanterBoxLong" on the Unit path, while the
        // MallPlanterBoxLong entry pairs that key with Unit2.
        Define("GrigoriBarricade", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("MallPlanterBoxLong");
        });
        // UltraLax through TrinketRockemShockem, and Blindfold after them, pass "Pickup.Idle".
        Define("UltraLax", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketGigawatt", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketStinkBombs", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketThinkingCap", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("HockeyTape", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("CircuitBoard", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketSharpShooters", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("DustinsSlammer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("DuctAndCover", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("DecoyDummy", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("BrassKnuckles", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketIronKnuckles", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketStunShield", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("TrinketRockemShockem", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        Define("Blindfold", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Pickup.Idle");
        });
        // ElevenItem1 passes "Prop.Idle", while ElevenItem2 and ElevenItem3 pass "Pickup.Idle".
        // The key is set per entry, not by a naming pattern.
        Define("ElevenItem1", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // From Blueprints to the end, every entry uses the Unit path with "Prop.Idle", so these
        // bodies differ only by Define name.
        Define("Blueprints", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Bottle", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FireproofCloth", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("HairDryer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("IsolationGoggles", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("FannyPack", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("LifeguardWhistle", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("SleepingBag", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("SqueakyToy", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketSurgicalShears", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("SwimGoggles", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("SwimsuitMagazine", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketWonderWoman", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("HighVoltMotor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MakeshiftCrank", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("MetalFile", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketArmPads", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketBigBritches", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketFistSpikes", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketFootSpikes", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketBrainFreeze", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketCounterPunch", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketWizardStaff", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketZoomer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketCoinPurse", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketWallet", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketVault", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketChestArmor", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketEnergizer", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketBattleGear", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("TrinketLensFlare", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("WoodenBear", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("KneePads", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("BaseballBat", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("ChestProtector", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Flashlight", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        Define("Beaker", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
        // PlushToy is the last Define call, and InitUnits returns after it.
        Define("PlushToy", (FGOTreeItemInterface item) =>
        {
            Base("Prefabs/Characters/Unit", false, null);
            Anim2DDef("Prop.Idle");
        });
    }
}
