/*
 * Computes a view matrix, projection matrix and frustum for the five camera modes that Update
 * handles, and each mode places the eye and the aim point from its own group of public fields.
 * Callers set Mode and that mode's fields, then call Update once per frame with the tracked
 * target's position and orientation. Update then writes Position, LookDirection, UpDirection,
 * ViewMatrix, ProjectionMatrix and Frustum together. Altitude angles are clamped when they are
 * assigned, so Update never sees a pitch steeper than 85 degrees. In Eva mode the eye follows a
 * reference point that ApplyEvaReferencePointPhysics moves, and that point must be given a
 * position before Update runs in this mode.
 */
using System;
using Microsoft.Xna.Framework;
using PeriluneCore.Utility.Enums;

namespace PeriluneCore.Utility
{
   public class Camera
      {
         /// <summary>
         /// 85 degrees in radians, about 1.4835. Keeping pitch below 90 degrees stops each look
         /// direction from becoming parallel to the up vector passed to CreateLookAt, where the
         /// view matrix would be undefined.
         /// </summary>
         private const float MaxAltitudeAngle = (float)(85 * (Math.PI / 180));
         /// <summary>
         /// Added to the Eva reference point's Y to lift the eye above that point.
         /// </summary>
         private const float EvaAstronautHeight = 1.85f;

         /// <summary>
         /// Starts at the 10-unit minimum that the SpotDistance setter enforces.
         /// </summary>
         private float _spotDistance = 10.0f;
         private float _spotAltitudeAngle;

         private float _onboardAltitudeAngle;

         private float _freeFlightAltitudeAngle;
         /// <summary>
         /// Starts at the 60-degree upper bound of FreeFlightFieldOfView, which is the same value
         /// Update uses for every other mode.
         /// </summary>
         private float _freeFlightFieldOfView = 60.0f;

         private float _evaAltitudeAngle;

         public CameraMode Mode { get; set; }
         public Vector3 Position { get; private set; }
         public Vector3 LookDirection { get; private set; }
         public Vector3 UpDirection { get; private set; }

         public Matrix ViewMatrix { get; private set; }
         public Matrix ProjectionMatrix { get; private set; }
         public BoundingFrustum Frustum { get; private set; }

         public float TouchSensitivity { get; set; }
         /// <summary>
         /// Passed straight to CreatePerspectiveFieldOfView as width over height; it is 0 until
         /// set, so it must be assigned before Update.
         /// </summary>
         public float AspectRatio { get; set; }
      
      // Spot camera fields
         public float SpotDistance
         {
            get
            {
               return _spotDistance;
            }

            // Anything at or below 10 becomes 10, so 4 gives 10 and 25 stays 25; this keeps the
            // Spot eye off the target so the normalised look direction is defined.
            set
            {
               if(value > 10.0f)
               {
                  _spotDistance = value;
               }
               else
               {
                  _spotDistance = 10.0f;
               }
            }
         }
         public float SpotAzimuthAngle { get; set; }
         public float SpotAltitudeAngle
         {
            get
            {
               return _spotAltitudeAngle;
            }

            set
            {
               // Clamps to plus or minus 85 degrees in radians: 1.6 is stored as about 1.4835 and
               // -2 as about -1.4835. The other three altitude setters repeat this rule.
               if(value > MaxAltitudeAngle)
               {
                  _spotAltitudeAngle = MaxAltitudeAngle;
               }
               else if(value < -MaxAltitudeAngle)
               {
                  _spotAltitudeAngle = -MaxAltitudeAngle;
               }
               else
               {
                  _spotAltitudeAngle = value;
               }
            }
         }

      // Onboard camera fields
         public Vector3 OnboardPosition { get; set; }
         public float OnboardAltitudeAngle
         {
            get
            {
               return _onboardAltitudeAngle;
            }

            set
            {
               if(value > MaxAltitudeAngle)
               {
                  _onboardAltitudeAngle = MaxAltitudeAngle;
               }
               else if(value < -MaxAltitudeAngle)
               {
                  _onboardAltitudeAngle = -MaxAltitudeAngle;
               }
               else
               {
                  _onboardAltitudeAngle = value;
               }
            }
         }

      // Fixed external camera fields
         public Vector3 FixedExternalPosition { get; set; }

      // Free flight camera fields
         public Vector3 FreeFlightReferencePointPosition { get; set; }
         public float FreeFlightAzimuthAngle { get; set; }
         public float FreeFlightAltitudeAngle
         {
            get
            {
               return _freeFlightAltitudeAngle;
            }

            set
            {
               if(value > MaxAltitudeAngle)
               {
                  _freeFlightAltitudeAngle = MaxAltitudeAngle;
               }
               else if(value < -MaxAltitudeAngle)
               {
                  _freeFlightAltitudeAngle = -MaxAltitudeAngle;
               }
               else
               {
                  _freeFlightAltitudeAngle = value;
               }
            }
         }
         public float FreeFlightFieldOfView
         {
            get
            {
               return _freeFlightFieldOfView;
            }

            set
            {
               // Clamps to 5 to 60 degrees, so 90 becomes 60 and 2 becomes 5; the value is in
               // degrees because Update converts it with ToRadians.
               if(value > 60.0f)
               {
                  _freeFlightFieldOfView = 60.0f;
               }
               else if(value < 5.0f)
               {
                  _freeFlightFieldOfView = 5.0f;
               }
               else
               {
                  _freeFlightFieldOfView = value;
               }
            }
         }
         public bool FreeFlightTrackSpacecraft { get; set; }

      // Eva camera fields
         public Vector3? EvaReferencePointPosition { get; set; }
         public Vector3 EvaReferencePointVelocity { get; set; }
         public float EvaAzimuthAngle { get; set; }
         public float EvaAltitudeAngle
         {
            get
            {
               return _evaAltitudeAngle;
            }

            set
            {
               if(value > MaxAltitudeAngle)
               {
                  _evaAltitudeAngle = MaxAltitudeAngle;
               }
               else if(value < -MaxAltitudeAngle)
               {
                  _evaAltitudeAngle = -MaxAltitudeAngle;
               }
               else
               {
                  _evaAltitudeAngle = value;
               }
            }
         }

         public Camera()
         {
            // Gives Frustum a value before the first Update, which replaces it.
            Frustum = new BoundingFrustum(Matrix.Identity);
         }

         public void ApplyEvaReferencePointPhysics(Vector3 acceleration, float timeDelta)
         {
            // Advances the position with the velocity from before this step, then updates the
            // velocity (explicit Euler): with velocity (2,0,0) and timeDelta 0.5, the point moves
            // 1 along X. While the position is null the lifted addition leaves it null, but the
            // velocity still accumulates.
            EvaReferencePointPosition += EvaReferencePointVelocity * timeDelta;
            EvaReferencePointVelocity += acceleration * timeDelta;
         }

         public void Update(Vector3 targetPosition, Matrix targetOrientation)
         {
            switch(Mode)
            {
               case CameraMode.Spot:
                  // Places the eye on a sphere of radius SpotDistance around the target: azimuth 0
                  // and altitude 0 give an offset of (0,0,1) times SpotDistance, on the +Z side.
                  // Positive altitude lifts the eye so it looks down at the target.
                  Position = targetPosition + new Vector3((float)(Math.Sin(SpotAzimuthAngle) * Math.Cos(SpotAltitudeAngle)), (float)Math.Sin(SpotAltitudeAngle), (float)(Math.Cos(SpotAzimuthAngle) * Math.Cos(SpotAltitudeAngle))) * SpotDistance;
                  LookDirection = Vector3.Normalize(targetPosition - Position);
                  UpDirection = Vector3.UnitY;
                  ViewMatrix = Matrix.CreateLookAt(Position, targetPosition, UpDirection);
                  break;
               case CameraMode.Onboard:
                  // OnboardPosition is in the craft's frame, so it is transformed by
                  // targetOrientation before it is added to the target position.
                  Position = targetPosition + Vector3.Transform(OnboardPosition, targetOrientation);
                  // The aim vector is also relative to the craft: altitude 0 gives (0,0,-1) in the
                  // craft's frame, and positive altitude tilts it toward the craft's Up. That Up
                  // is also the camera's up vector, so the view rolls with the craft.
                  Vector3 onboardLookAtPoint = Position + Vector3.Transform(new Vector3(0.0f, (float)Math.Sin(OnboardAltitudeAngle), -(float)Math.Cos(OnboardAltitudeAngle)), targetOrientation);
                  LookDirection = Vector3.Normalize(onboardLookAtPoint - Position);
                  UpDirection = targetOrientation.Up;
                  ViewMatrix = Matrix.CreateLookAt(Position, onboardLookAtPoint, UpDirection);
                  break;
               case CameraMode.FixedExternal:
                  // As in Onboard, the offset turns with the craft's orientation, but the camera
                  // always aims back at the target position.
                  Position = targetPosition + Vector3.Transform(FixedExternalPosition, targetOrientation);
                  LookDirection = Vector3.Normalize(targetPosition - Position);
                  UpDirection = targetOrientation.Up;
                  ViewMatrix = Matrix.CreateLookAt(Position, targetPosition, UpDirection);
                  break;
               case CameraMode.FreeFlight:
                  // Unlike the other modes, the eye ignores targetPosition and sits at the
                  // reference point.
                  Position = FreeFlightReferencePointPosition;
                  // Azimuth 0 and altitude 0 aim along -Z, and azimuth π/2 aims along +X. Up is
                  // world Y, and the setter's pitch cap keeps the aim off that axis.
                  Vector3 freeFlightLookAtPoint = Position + new Vector3((float)(Math.Sin(FreeFlightAzimuthAngle) * Math.Cos(FreeFlightAltitudeAngle)), (float)Math.Sin(FreeFlightAltitudeAngle), -(float)(Math.Cos(FreeFlightAzimuthAngle) * Math.Cos(FreeFlightAltitudeAngle)));
                  LookDirection = Vector3.Normalize(freeFlightLookAtPoint - Position);
                  UpDirection = Vector3.UnitY;
                  ViewMatrix = Matrix.CreateLookAt(Position, freeFlightLookAtPoint, UpDirection);
                  break;
               case CameraMode.Eva:
                  // If this is null then EvaReferencePointPosition has not been set for the current Eva session
                  if(EvaReferencePointPosition is null) { throw new ArgumentException("EvaReferencePointPosition"); }

                  // The eye sits EvaAstronautHeight above the reference point; the aim vector uses
                  // the same formula as FreeFlight.
                  Position = new Vector3(EvaReferencePointPosition.Value.X, EvaReferencePointPosition.Value.Y + EvaAstronautHeight, EvaReferencePointPosition.Value.Z);
                  Vector3 evaLookAtPoint = Position + new Vector3((float)(Math.Sin(EvaAzimuthAngle) * Math.Cos(EvaAltitudeAngle)), (float)Math.Sin(EvaAltitudeAngle), -(float)(Math.Cos(EvaAzimuthAngle) * Math.Cos(EvaAltitudeAngle)));
                  LookDirection = Vector3.Normalize(evaLookAtPoint - Position);
                  UpDirection = Vector3.UnitY;
                  ViewMatrix = Matrix.CreateLookAt(Position, evaLookAtPoint, UpDirection);
                  break;
            }
            
            // The field of view for all modes, bar the free flight mode, should be 60.0f, this is the default prior to free flight mode being selected
            float fieldOfView = Mode == CameraMode.FreeFlight ? FreeFlightFieldOfView : 60.0f;

            // A near plane of 1 and a far plane of 10000 apply to every mode. A Mode with no case
            // above keeps the view fields from the previous call but still rebuilds the
            // projection.
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fieldOfView), AspectRatio, 1.0f, 10000.0f);
            // View times projection, in XNA's row-vector order, gives a frustum in world space for
            // this frame.
            Frustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);
         }
   }
}
