/*
 * Harmony prefixes that stop the game's replay and gameplay camera updates while FPV mode is on. A
 * prefix returning false skips the original method. The two per-frame update patches call
 * QuadModController.UpdateCamera in its place; the fixed-update ones are only skipped.
 */
using HarmonyLib;
using QuadMod.Input;
using QuadMod.Data;

namespace QuadMod.Patches
{
    [HarmonyPatch(typeof(ReplayEditor.ReplayCameraController), "Update")]
    class ReplayCameraPatch
    {
        private static bool Prefix()
        {
            if (QuadModController.Instance.FpvModeEnabled)
            {
                QuadModController.Instance.UpdateCamera();
            }
            return !QuadModController.Instance.FpvModeEnabled;
        }
    }

    [HarmonyPatch(typeof(CameraController), "NewFixedUpdateCameraCode")]
    class NewFixedUpdateCameraPatch
    {
        /// <summary>
        /// Only suppresses the original; the camera is moved by the per-frame patches instead.
        /// </summary>
        private static bool Prefix()
        {
            return !QuadModController.Instance.FpvModeEnabled;
        }
    }

    [HarmonyPatch(typeof(CameraController), "NewUpdateCameraCode")]
    class NewUpdateCameraPatch
    {
        private static bool Prefix()
        {
            if (QuadModController.Instance.FpvModeEnabled)
            {
                QuadModController.Instance.UpdateCamera();
            }
            return !QuadModController.Instance.FpvModeEnabled;
        }
    }

    [HarmonyPatch(typeof(CameraController), "MoveCameraToPlayerFixedUpdate")]
    class MoveCameraToPlayerCameraPatch
    {
        private static bool Prefix()
        {
            return !QuadModController.Instance.FpvModeEnabled;
        }
    }
}
