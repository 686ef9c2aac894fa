namespace PeriluneCore.Utility.Enums
{
   /// <summary>
   /// These are the program defined soundeffect group IDs.
   /// </summary>
   public enum InGameSoundEffectGroupID
   {
      /// <summary>
      /// the group ID for the breathing sounds
      /// </summary>
      Breathing,

      /// <summary>
      /// the group ID for the engine sounds
      /// </summary>
      Engine,

      /// <summary>
      /// The group ID for the RCS sounds
      /// </summary>
      Rcs,

      /// <summary>
      /// The groupID for the crash sounds
      /// </summary>
      Crash,

      /// <summary>
      /// The groupID for the success sounds
      /// </summary>
      Success,

      /// <summary>
      /// The groupID for the Voice commence descent sounds
      /// </summary>
      VoiceCommenceDescent,

      /// <summary>
      /// the groupID for the Voice contact sounds
      /// </summary>
      VoiceContact,

      /// <summary>
      /// the groupID for the Voice 1000 sounds
      /// </summary>
      VoiceOneThousand,

      /// <summary>
      /// the groupID for the Voice 750 sounds
      /// </summary>
      VoiceSevenFifty,

      /// <summary>
      /// the groupID for the Voice 500 sounds
      /// </summary>
      VoiceFiveHundred,

      /// <summary>
      /// the groupID for the Voice 250 sounds
      /// </summary>
      VoiceTwoFifty,

      /// <summary>
      /// the groupID for the Voice 100 sounds
      /// </summary>
      VoiceOneHundred,

      /// <summary>
      /// the groupID for the Voice 50 sounds
      /// </summary>
      VoiceFifty,

      /// <summary>
      /// the groupID for the Voice 25 sounds
      /// </summary>
      VoiceTwentyFive,

      /// <summary>
      /// the groupID for the Voice 10 sounds
      /// </summary>
      VoiceTen,

      /// <summary>
      /// the groupID for the Voice 5 sounds
      /// </summary>
      VoiceFive,

      /// <summary>
      /// the groupID for the Voice Fuel degraded to 75% sounds
      /// </summary>
      VoiceFuelSeventyFive,

      /// <summary>
      /// the groupID for the Voice Fuel degraded to 50% sounds
      /// </summary>
      VoiceFuelFifty,

      /// <summary>
      /// the groupID for the Voice Fuel degraded to 25% sounds
      /// </summary>
      VoiceFuelTwentyFive,

      /// <summary>
      /// the groupID for the Voice Fuel degraded to 10% sounds
      /// </summary>
      VoiceFuelTen


   }
}
