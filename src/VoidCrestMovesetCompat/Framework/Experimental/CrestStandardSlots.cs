/*
 * Names the standard recipe slot IDs and maps each to the feature kind it accepts; the recipe
 * validator uses this map to check what fills each slot.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VoidCrestMovesetCompat.Framework.Experimental;

public static class StandardCrestSlots
{
    public const string Identity = "identity";
    public const string Progression = "progression";

    /// <summary>
    /// All ten attack slots take Attack features, and each of the other six slots takes the kind of
    /// the same name.
    /// </summary>
    public const string NormalAttack = "attack.normal";
    public const string AlternateAttack = "attack.alternate";
    public const string UpAttack = "attack.up";
    public const string AlternateUpAttack = "attack.up.alternate";
    public const string DownAttack = "attack.down";
    public const string AlternateDownAttack = "attack.down.alternate";
    public const string WallAttack = "attack.wall";
    public const string DashAttack = "attack.dash";
    public const string ChargeAttack = "attack.charge";
    public const string ChallengeAttack = "attack.challenge";

    public const string Bind = "bind";
    public const string Animation = "animation";
    public const string Audio = "audio";
    public const string Visual = "visual";

    /// <summary>
    /// Keys are compared ordinally, so slot IDs must match these constants exactly, including case.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, CrestFeatureKind> KnownSlotKinds =
        new ReadOnlyDictionary<string, CrestFeatureKind>(
            new Dictionary<string, CrestFeatureKind>(System.StringComparer.Ordinal)
            {
                [Identity] = CrestFeatureKind.Identity,
                [Progression] = CrestFeatureKind.Progression,
                [NormalAttack] = CrestFeatureKind.Attack,
                [AlternateAttack] = CrestFeatureKind.Attack,
                [UpAttack] = CrestFeatureKind.Attack,
                [AlternateUpAttack] = CrestFeatureKind.Attack,
                [DownAttack] = CrestFeatureKind.Attack,
                [AlternateDownAttack] = CrestFeatureKind.Attack,
                [WallAttack] = CrestFeatureKind.Attack,
                [DashAttack] = CrestFeatureKind.Attack,
                [ChargeAttack] = CrestFeatureKind.Attack,
                [ChallengeAttack] = CrestFeatureKind.Attack,
                [Bind] = CrestFeatureKind.Bind,
                [Animation] = CrestFeatureKind.Animation,
                [Audio] = CrestFeatureKind.Audio,
                [Visual] = CrestFeatureKind.Visual
            });

    /// <summary>
    /// Returns false for any ID not in the table, including ones that differ in case or carry
    /// padding, since nothing is trimmed here. The kind is then the default, Identity, so check the
    /// return value before using it.
    /// </summary>
    public static bool TryGetExpectedKind(string slotId, out CrestFeatureKind kind)
    {
        return KnownSlotKinds.TryGetValue(slotId, out kind);
    }
}
