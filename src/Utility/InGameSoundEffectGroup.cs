using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using PeriluneCore.Utility.Enums;

namespace PeriluneCore.Utility
{
   // These objects assume that the SoundEffect objects they are created with are mono and not stereo
   public class InGameSoundEffectGroup : IDisposable
      {
         private readonly List<SoundEffect> _soundEffects;
         private readonly Random _random;

         public InGameSoundEffectGroupID ID { get; set; }
         public List<SoundEffectInstance> SoundEffectInstances { get; private set; }

         // null value means no trigger has been requested yet
         public float? TimeSinceLastTrigger { get; set; }

         public int MinimumTriggerInterval { get; set; }
         public int MaximumTriggerInterval { get; set; }
         public int CurrentTriggerInterval { get; set; }

         public bool IsLooped { get; set; }

         public InGameSoundEffectGroup(InGameSoundEffectGroupID id, List<SoundEffect> soundEffects, int minimumTriggerInterval, int maximumTriggerInterval, bool isLooped)
         {
            _soundEffects = soundEffects;
            _random = new Random();

            ID = id;
            SoundEffectInstances = new List<SoundEffectInstance>();
            MinimumTriggerInterval = minimumTriggerInterval;
            MaximumTriggerInterval = maximumTriggerInterval;
            // Random.Next excludes the upper bound. Min 5 and max 10 gives 5 to 9, equal values
            // give that value, and min above max throws.
            CurrentTriggerInterval = _random.Next(MinimumTriggerInterval, MaximumTriggerInterval);
            IsLooped = isLooped;
         }

         /// <summary>
         /// Must run before volume, pitch or triggering have any effect. It makes one instance per
         /// effect, each looping as IsLooped says.
         /// </summary>
         public void Initialise()
         {
            // In case the method has previously been called
            foreach(SoundEffectInstance soundEffectInstance in SoundEffectInstances)
            {
               soundEffectInstance.Dispose();
            }
            SoundEffectInstances.Clear();

            foreach(SoundEffect soundEffect in _soundEffects)
            {
               SoundEffectInstance soundEffectInstance = soundEffect.CreateInstance();
               soundEffectInstance.IsLooped = IsLooped;
               SoundEffectInstances.Add(soundEffectInstance);
            }
         }

         /// <summary>
         /// Reaches only instances that Initialise has created.
         /// </summary>
         public void SetVolume(float volume)
         {
            foreach(SoundEffectInstance soundEffectInstance in SoundEffectInstances)
            {
               soundEffectInstance.Volume = volume;
            }
         }

         public void SetPitch(float pitch)
         {
            foreach(SoundEffectInstance soundEffectInstance in SoundEffectInstances)
            {
               soundEffectInstance.Pitch = pitch;
            }
         }

      // Used by the main game loop but ultimately calls the SoundEffectInstance.Play method
      #region trigger method
         // Returns a non-null int if one of the sound effect instances in this group is requested for play
         public int? RequestTrigger()
         {
            int? nullableSoundEffectInstanceIndex = null;

            // Either it has never been triggered before or this sound effect is well overdue being triggered
            if(TimeSinceLastTrigger is null || TimeSinceLastTrigger >= CurrentTriggerInterval)
            {
               // Reset these
               TimeSinceLastTrigger = 0.0f;
               CurrentTriggerInterval = _random.Next(MinimumTriggerInterval, MaximumTriggerInterval);

               // With an empty instance list, Next(0) returns 0 and ElementAt then throws. At
               // least one effect must have gone through Initialise.
               int soundEffectIndexToTrigger = _random.Next(SoundEffectInstances.Count);
               SoundEffectInstances.ElementAt(soundEffectIndexToTrigger).Play();

               // The index refers to SoundEffectInstances, so the caller can reach the instance
               // that is playing.
               nullableSoundEffectInstanceIndex = soundEffectIndexToTrigger;
            }

            return nullableSoundEffectInstanceIndex;
         }
      #endregion
      
      // Required to implement the IDisposable interface
      #region Dispose method
         protected virtual void Dispose(bool disposing)
         {
            foreach(SoundEffectInstance soundEffectInstance in SoundEffectInstances)
            {
               soundEffectInstance.Dispose();
            }

            // Puts the group back into the never-triggered state.
            TimeSinceLastTrigger = null;
         }

         public void Dispose()
         {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
         }
      }
   #endregion
}
