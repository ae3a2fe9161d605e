// Stands in for the two HarmonyX members the plugin calls, which Lib.Harmony lacks; they hand on
// to Lib.Harmony's own PatchAll and UnpatchAll.
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyXExtensions
{
    extension(Harmony harmony)
    {
        public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
        {
            Harmony created = new Harmony(harmonyInstanceId);
            created.PatchAll(assembly);
            return created;
        }

        public void UnpatchSelf() => harmony.UnpatchAll(harmony.Id);
    }
}
