/*
 * Holds reflection handles to game fields, resolved once when the class is first used, and reads
 * them through Get, which turns every failure into default(T) instead of throwing, so hooks can
 * read game state without guarding each step.
 */
using System;
using System.Reflection;

namespace ShiftReport
{
    /// <summary>
    /// Reads of the game's private fields, each looked up once by name. A field the game lacks is
    /// null here.
    /// </summary>
    internal static class Ref
    {
        public static readonly FieldInfo AllPlayersDead = Field(typeof(RunManager), "allPlayersDead");
        public static readonly FieldInfo AllExtractionComplete = Field(typeof(RoundDirector), "allExtractionPointsCompleted");
        public static readonly FieldInfo SteamId = Field(typeof(PlayerAvatar), "steamID");
        public static readonly FieldInfo PlayerName = Field(typeof(PlayerAvatar), "playerName");
        public static readonly FieldInfo GrabbedObject = Field(typeof(PhysGrabber), "grabbedPhysGrabObject");
        public static readonly FieldInfo CartItems = Field(typeof(PhysGrabCart), "itemsInCart");
        public static readonly FieldInfo DroneOwner = Field(typeof(ItemDrone), "droneOwner");
        public static readonly FieldInfo TogglePlayer = Field(typeof(ItemToggle), "playerTogglePhotonID");
        public static readonly FieldInfo LastGrabber = Field(typeof(PhysGrabObject), "lastPlayerGrabbing");
        public static readonly FieldInfo HurtPlayer = Field(typeof(HurtCollider), "hurtPlayer");
        public static readonly FieldInfo ObjectHurtPlayer = Field(typeof(EnemyHealth), "objectHurtPlayer");

        /// <summary>
        /// default(T) for a missing field, a null instance or a read that fails.
        /// </summary>
        public static T Get<T>(FieldInfo field, object instance)
        {
            if (field == null || instance == null)
                return default(T);
            try
            {
                // The pattern match does no conversion: a null value or one of another type yields
                // default(T), so Get<float>(CartItems, cart) gives 0f, because the boxed int is
                // not a float.
                return field.GetValue(instance) is T value ? value : default(T);
            }
            catch
            {
                // Any exception from GetValue, such as an instance of the wrong type, ends here.
                return default(T);
            }
        }

        private static FieldInfo Field(Type type, string name)
        {
            // Instance with both visibility flags finds the field whether public or private, but
            // never a static one.
            return type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }
}
