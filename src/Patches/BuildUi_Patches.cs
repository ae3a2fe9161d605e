/*
 * Hands the build menu's lifecycle and behaviour over to BuildUiController through Harmony patches
 * on BuildUi. Postfixes on Start, UpdateTagButtons and OnHoverPiece run after the game's method
 * and add to its result. Prefixes returning false skip the game's method entirely, so the
 * controller's version replaces it. OnDestroy and OpenBuildMenu prefixes return nothing, so the
 * controller acts first and the game's method still runs.
 */
using HarmonyLib;

namespace BetterBuildMenu.Patches
{
    [HarmonyPatch(typeof(BuildUi))]
    static class BuildUi_Patches
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(BuildUi.Start))]
        static void Start_Postfix(BuildUi __instance)
        {
            // As a postfix, setup runs only after the game's own Start has finished initializing
            // the instance.
            BuildUiController.SetupBuildUi(__instance);
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.OnDestroy))]
        static void OnDestroy_Prefix()
        {
            // Teardown happens before the game's OnDestroy body, while its state is still intact.
            BuildUiController.DestroyBuildUi();
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.OpenBuildMenu))]
        static void OpenBuildMenu_Prefix()
        {
            BuildUiController.ShowBuildUi();
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(BuildUi.UpdateTagButtons))]
        static void UpdateTagButtons_Postfix(BuildUi __instance)
        {
            // Runs after the game has refreshed its tag buttons, so the counts are applied on top
            // of that result.
            BuildUiController.ShowTagCounts(__instance);
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.UpdatePieceButtons))]
        static bool UpdatePieceButtons_Prefix(BuildUi __instance)
        {
            BuildUiController.UpdatePieceButtons(__instance);
            // Returning false tells Harmony to skip the original method, so only the controller's
            // logic runs.
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.UpdateSearch))]
        static bool UpdateSearch_Prefix(BuildUi __instance, string term)
        {
            BuildUiController.UpdateSearch(__instance, term);
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.UpdatePieceSelection))]
        static bool UpdatePieceSelection_Prefix(BuildUi __instance, Piece selectedPiece)
        {
            BuildUiController.UpdatePieceSelection(__instance, selectedPiece);
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.FocusPiece))]
        static bool FocusPiece_Prefix(BuildUiPieceButton button)
        {
            // Only the button's Piece reaches the controller, which focuses by piece rather than
            // by button.
            BuildUiController.FocusPiece(button.Piece);
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.ConfigureButtonNavigation))]
        static bool ConfigureButtonNavigation_Prefix(BuildUi __instance)
        {
            BuildUiController.ConfigureButtonNavigation(__instance);
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.GetFirstPieceButton))]
        static bool GetFirstPieceButton_Prefix(ref UnityEngine.GameObject __result)
        {
            // Because the original is skipped, the value written to __result becomes the method's
            // return value.
            __result = BuildUiController.GetFirstPieceButton();
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.SelectFirstPiece))]
        static bool SelectFirstPiece_Prefix()
        {
            BuildUiController.SelectFirstPiece();
            return false;
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(BuildUi.OnHoverPiece))]
        static void OnHoverPiece_Postfix(BuildUi __instance)
        {
            // Runs after the game's own hover handling has completed.
            BuildUiController.OnHoverPiece(__instance);
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BuildUi.SelectFirstAvailableButton))]
        static bool SelectFirstAvailableButton_Prefix(BuildUi __instance)
        {
            BuildUiController.SelectFirstAvailableButton(__instance);
            return false;
        }
    }
}
