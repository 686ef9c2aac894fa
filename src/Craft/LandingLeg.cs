/*
 * Plain data holder for one landing leg: a contact point and compression vector set at
 * construction, plus a separately settable compression value.
 */
using Microsoft.Xna.Framework;

namespace PeriluneCore.Craft
{
    public class LandingLeg
    {
        public Vector3 ContactPoint { get; set; }
        public Vector3 CompressionVector { get; set; }
        
        // Float value ranging from 0 to 1.
        public float CompressionValue { get; set; }

        public LandingLeg(Vector3 contactPoint, Vector3 compressionVector)
        {
            ContactPoint = contactPoint;
            CompressionVector = compressionVector;
        }
    }
}
