/*
 * Groups six settings as enum values with no logic: spacecraft detail, terrain detail, terrain
 * resolution, touch sensitivity, voice volume and star scale.
 */
using PeriluneCore.Utility.Enums;

namespace PeriluneCore.Utility
{
   public class SettingsParameters
      {
       public SpacecraftDetailSettingsValue SpacecraftDetail { get; set; }
       public TerrainDetailSettingsValue TerrainDetail { get; set; }
       public TerrainResolutionSettingsValue TerrainResolution { get; set; }
       public TouchSensitivitySettingsValue TouchSensitivity { get; set; }
       public VoiceVolumeSettingsValue VoiceVolume { get; set; }
       public StarScaleSettingsValue StarScale { get; set; }
   }
}
