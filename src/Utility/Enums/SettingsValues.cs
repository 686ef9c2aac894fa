namespace PeriluneCore.Utility.Enums
{
   /// <summary>
   /// Describes the settings values for Spacecraft Detail
   /// </summary>
   public enum SpacecraftDetailSettingsValue
   {
      /// <summary>
      /// Low Spacecraft Detail
      /// </summary>
      Low,

      /// <summary>
      /// High Spacecraft Detail
      /// </summary>
      High,
   }

   /// <summary>
   /// Describes the settings values for Terrain Detail
   /// </summary>
   public enum TerrainDetailSettingsValue
   {
      /// <summary>
      /// Low Terrain Detail
      /// </summary>
      Low,

      /// <summary>
      /// Medium Terrain Detail
      /// </summary>
      Medium,

      /// <summary>
      /// High Terrain Detail
      /// </summary>
      High,
   }

   /// <summary>
   /// Describes the settings values for Terrain Resolution
   /// </summary>
   public enum TerrainResolutionSettingsValue
   {
      /// <summary>
      /// Low Terrain Resolution
      /// </summary>
      Low,

      /// <summary>
      /// Medium Terrain Resolution
      /// </summary>
      Medium,

      /// <summary>
      /// High Terrain Resolution
      /// </summary>
      High
   }

   /// <summary>
   /// Describes the settings values for Touch Sensitivity
   /// </summary>
   public enum TouchSensitivitySettingsValue
   {
      /// <summary>
      /// Low Touch Sensitivity
      /// </summary>
      Low,

      /// <summary>
      /// Medium Touch Sensitivity
      /// </summary>
      Medium,

      /// <summary>
      /// High Touch Sensitivity
      /// </summary>
      High
   }

   /// <summary>
   /// Describes the settings values for Voice Volume
   /// </summary>
   public enum VoiceVolumeSettingsValue
   {
      /// <summary>
      /// Off Voice Volume
      /// </summary>
      Off,

      /// <summary>
      /// Low Voice Volume
      /// </summary>
      Low,

      /// <summary>
      /// Normal Voice Volume
      /// </summary>
      Normal,
   }

   /// <summary>
   /// Describes the settings values for Star Scale
   /// </summary>
   public enum StarScaleSettingsValue
   {
      /// <summary>
      /// Zero Star Scale
      /// </summary>
      Zero,

      /// <summary>
      /// One Star Scale
      /// </summary>
      One,

      /// <summary>
      /// Two Star Scale
      /// </summary>
      Two,

      /// <summary>
      /// Three Star Scale
      /// </summary>
      Three,

      /// <summary>
      /// Four Star Scale
      /// </summary>
      Four,
   }
}
