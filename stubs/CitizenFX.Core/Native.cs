// Stand-in for the FiveM runtime's natives (CitizenFX.Core.Native), not FiveM's code: only the natives that
// TelleRen-Tazed calls. Each keeps the state it sets, for the host to set and read.
using System.IO;

namespace CitizenFX.Core.Native
{
    public enum Hash
    {
        LOAD_RESOURCE_FILE,
        SHAKE_GAMEPLAY_CAM,
        STOP_GAMEPLAY_CAM_SHAKING
    }

    public static class Function
    {
        public static void Call(Hash hash, params object[] args)
        {
            API.Shake = hash == Hash.SHAKE_GAMEPLAY_CAM ? (string)args[0] : null;
        }

        // LOAD_RESOURCE_FILE: the text of that file in the host's resource folder, null where there is none.
        public static T Call<T>(Hash hash, params object[] args)
        {
            // This ignores the resource name in args[0]. FiveM reads the file from that named
            // resource.
            string path = Path.Combine(API.ResourceFolder, (string)args[1]);
            return (T)(object)(File.Exists(path) ? File.ReadAllText(path) : null);
        }
    }

    public static class API
    {
        public static string ResourceFolder = "";
        public static int Clock;
        public static bool Stunned;
        public static string Timecycle;
        public static float Strength;
        public static string Shake;
        public static int RagdollUntil;

        public static bool OnGround => RagdollUntil > Clock;

        public static void Reset()
        {
            Clock = RagdollUntil = 0;
            Stunned = false;
            Timecycle = Shake = null;
            Strength = 0f;
        }

        public static string GetCurrentResourceName() => "TelleRen-Tazed";

        /// <summary>
        /// Always false here, where FiveM checks the player's ACE permissions.
        /// </summary>
        public static bool IsPlayerAceAllowed(string playerSrc, string aceObject) => false;

        public static int PlayerPedId() => 1;

        public static int GetGameTimer() => Clock;

        public static bool IsPedBeingStunned(int ped, int p1) => Stunned;

        public static void SetTimecycleModifier(string modifierName) => Timecycle = modifierName;

        public static void SetTimecycleModifierStrength(float strength) => Strength = strength;

        public static void ClearTimecycleModifier() => Timecycle = null;

        public static void ResetPedRagdollTimer(int ped)
        {
        }

        public static void SetPedToRagdoll(int ped, int time1, int time2, int ragdollType, bool p4, bool p5, bool p6) => RagdollUntil = Clock + time1;
    }
}
