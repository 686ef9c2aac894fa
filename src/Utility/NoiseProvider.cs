using System;

namespace PeriluneCore.Utility
{
   /// <summary>
   /// Seeded fractal value noise in X and Z. The first octave has a wavelength of scale world
   /// units; each next one doubles the frequency and multiplies the amplitude by persistence. The
   /// sum is divided by the total amplitude, so values lie within -1..1.
   /// </summary>
   public class NoiseProvider
   {
      private readonly int _seed;
      private readonly int _octaves;
      private readonly float _persistence;
      private readonly float _scale;

      public NoiseProvider(int seed, int octaves, float persistence, float scale)
      {
         _seed = seed;
         _octaves = octaves;
         _persistence = persistence;
         _scale = scale;
      }

      // A value in -1..1 fixed by the seed, the octave and the lattice point.
      private float GetLatticeValue(int octave, int x, int z)
      {
         uint hash = (uint)_seed * 0x9E3779B1u ^ (uint)octave * 0x85EBCA77u ^ (uint)x * 0xC2B2AE3Du ^ (uint)z * 0x27D4EB2Fu;
         hash ^= hash >> 15;
         hash *= 0x2C1B3C6Du;
         hash ^= hash >> 12;
         hash *= 0x297A2D39u;
         hash ^= hash >> 15;

         return hash / (float)uint.MaxValue * 2.0f - 1.0f;
      }

      private float GetSmoothValue(int octave, float x, float z)
      {
         int x0 = (int)MathF.Floor(x);
         int z0 = (int)MathF.Floor(z);
         float xFraction = x - x0;
         float zFraction = z - z0;

         float near = Globals.CosineInterpolate(GetLatticeValue(octave, x0, z0), GetLatticeValue(octave, x0 + 1, z0), xFraction);
         float far = Globals.CosineInterpolate(GetLatticeValue(octave, x0, z0 + 1), GetLatticeValue(octave, x0 + 1, z0 + 1), xFraction);

         return Globals.CosineInterpolate(near, far, zFraction);
      }

      public float GetValue(float x, float z)
      {
         float sum = 0.0f;
         float totalAmplitude = 0.0f;
         float amplitude = 1.0f;
         float frequency = 1.0f / _scale;

         for (int octave = 0; octave < _octaves; octave++)
         {
            sum += amplitude * GetSmoothValue(octave, x * frequency, z * frequency);
            totalAmplitude += amplitude;
            amplitude *= _persistence;
            frequency *= 2.0f;
         }

         return sum / totalAmplitude;
      }
   }
}
