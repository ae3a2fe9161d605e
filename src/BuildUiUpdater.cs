/*
 * Relays Unity frame updates to BuildUiController and hides its extras when disabled.
 */
using UnityEngine;

namespace BetterBuildMenu;

sealed class BuildUiUpdater : MonoBehaviour
{
    void Update() => BuildUiController.Update();

    void OnDisable() => BuildUiController.HideBuildUi();
}
