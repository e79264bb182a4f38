namespace IxleNor.Core.Profiles;

/// <summary>
/// Single source of the profile-default policy. Profiles arrive from several
/// sources (files, imports, the cloud, AI) and until now each one decided for
/// itself whether it required IsDefault. These helpers shape the set as a
/// whole instead, so no source can drift from the others.
/// </summary>
public static class ProfileDefaults
{
    /// <summary>
    /// Whether an AI profile found one this run may claim the default. Never
    /// once the user has picked one: AI proposes, the user disposes, and that
    /// holds across runs, which only a persisted answer can do - a flag minted
    /// in memory is already gone. A generated fallback may still become it;
    /// something has to be, and reviewing that guess is what AI is for.
    /// </summary>
    public static bool AiProfileMayClaimDefault(IEnumerable<Profile> storedProfiles)
    {
        // Needs the stored profiles, not in-memory flags. An empty set allows the claim.
        return !UserHasPickedDefault(storedProfiles);
    }

    /// <summary>
    /// Whether the user themselves has marked one the default. This is the
    /// authority every installer checks first: a user's choice is never
    /// written over, so a later import of the same plugin cannot clear it.
    /// </summary>
    public static bool UserHasPickedDefault(IEnumerable<Profile> storedProfiles)
    {
        // Only a User-type profile that is marked default counts. Null entries are skipped, and
        // default profiles of other types do not block.
        return storedProfiles.Any(p => p is not null
            && p.ProfileType == ProfileType.User && p.IsDefault);
    }

    /// <summary>
    /// Whether a generated profile may still become the default. A generated
    /// default is only ever substitute-grade - the AI proposes a replacement
    /// afterwards, and with no user profile the UI has nothing at all to show
    /// except this one - so it holds a non-generated default even then. It may
    /// claim only an empty slot or one holding the generator's own last
    /// default, which is what keeps "Default in previously saved profiles"
    /// working.
    /// </summary>
    public static bool GeneratedProfileMayClaimDefault(IEnumerable<Profile> storedProfiles)
    {
        // Any default that is not generated blocks the claim. An empty set, or one whose only
        // default is the generated one, allows it.
        return !storedProfiles.Any(p => p.IsDefault && !IsGenerated(p));
    }

    /// <summary>
    /// The generator's one fixed name, on a profile whose type was never
    /// assigned.
    /// </summary>
    private static bool IsGenerated(Profile profile)
    {
        // ProfileType == default means the enum's zero value. The name match here is exact and
        // case-sensitive, unlike ProfileNames.IsReserved, which trims and ignores case.
        return profile is not null
            && profile.ProfileType == default
            && profile.Name == "Default";
    }
}
