/*
 * Before each BuildUiPieceButton.Setup call, detaches the button's RefreshSearchTerm from
 * language-change events; removing an unattached handler does nothing.
 */
using HarmonyLib;

namespace BetterBuildMenu.Patches
{
    [HarmonyPatch(typeof(BuildUiPieceButton))]
    static class BuildUiPieceButton_Patches
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUiPieceButton.Setup))]
        static void Setup_Prefix(BuildUiPieceButton __instance)
        {
            Localization.OnLanguageChange -= __instance.RefreshSearchTerm;
        }
    }
}
