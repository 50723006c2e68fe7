/*
 * Mirrors a Vehicle model onto its Unity object. Start sets the initial position, name, body color
 * and shaders. Each Update then applies transparency for virtual vehicles, scale by vehicle type,
 * headlights from the first function flag, and a smoothed position and rotation; it returns early
 * while Vehicle is null. The smoothing keeps CurrentPosition, PredictedPosition,
 * LastMeasuredPosition and two timestamps between frames and draws the vehicle between the
 * interpolation start and a predicted target instead of jumping to each reported position.
 */
using System;
using AssemblyCSharp.Track;
using AssemblyCSharp.TrackObjects;
using UnityEngine;

namespace AssemblyCSharp.Scripts
{
    public class VehicleScript : MonoBehaviour
    {
        public GameObject RightLamp;
        public GameObject LeftLamp;
        public GameObject RightLampLight;
        public GameObject LeftLampLight;
        public GameObject Body;
        public GameObject FrontPart;
        public GameObject FrontScreen;
        
        public Vehicle Vehicle;

        public GameObject Camera;

        /// <summary>
        /// Set in Update from the vehicle type; Start applies it while it is still zero, so the
        /// object has zero scale until the first Update.
        /// </summary>
        private Vector3 Dimensions;

        /// <summary>
        /// Virtual flag that the front part, screen and lamps were last made transparent for; it
        /// starts false, so their alpha is first rewritten only when the flag turns true.
        /// </summary>
        private bool LastIsVirtual;

        /// <summary>
        /// Start point of the interpolation; after any non-first change it holds the position where
        /// the vehicle was drawn.
        /// </summary>
        private Vector3 CurrentPosition = Vector3.zero;
        /// <summary>
        /// Interpolation target: the drawn position plus the latest reported movement.
        /// </summary>
        private Vector3 PredictedPosition = Vector3.one;
        /// <summary>
        /// Previous CurrentPosition, used to compute that movement.
        /// </summary>
        private Vector3 LastMeasuredPosition = Vector3.zero;

        private float TimeStampLastMeasurement = Time.time;
        private float TimeStampLastChangedPosition = Time.time;

        /// <summary>
        /// Makes the first position change snap directly instead of interpolating.
        /// </summary>
        private bool IsFirstTime = true;

        /// <summary>
        /// Every part present gets the transparent bumped diffuse shader, so the alpha values
        /// written in Update take effect.
        /// </summary>
        private void Start()
        {
            transform.position = Utility.ConvertToLeftHandedCoordinateSet(Vehicle.X, Vehicle.Y, Vehicle.Z);

            transform.GetComponent<ParticleSystem>().enableEmission = false;
            name = "Vehicle " + Vehicle.Id;

            Body.GetComponent<Renderer>().material.color = Vehicle.GetColor();

            transform.localScale = Dimensions;

            Body.GetComponent<Renderer>().material.shader = ResourceManager.ShaderTransparentBumpedDiffuse;

            if (FrontPart != null)
            {
                FrontPart.GetComponent<Renderer>().material.shader = ResourceManager.ShaderTransparentBumpedDiffuse;
            }
            if (FrontScreen != null)
                FrontScreen.GetComponent<Renderer>().material.shader = ResourceManager.ShaderTransparentBumpedDiffuse;

            if (RightLamp != null)
            {
                RightLamp.GetComponent<Renderer>().material.shader = ResourceManager.ShaderTransparentBumpedDiffuse;
            }

            if (LeftLamp != null)
            {
                LeftLamp.GetComponent<Renderer>().material.shader = ResourceManager.ShaderTransparentBumpedDiffuse;
            }
        }


        void Update()
        {
            if (Vehicle == null)
                return;

            // The body's alpha is rewritten every frame, 0.5 for virtual vehicles and 1 otherwise,
            // and its RGB is kept.
            Body.GetComponent<Renderer>().material.color = new Color(Body.GetComponent<Renderer>().material.color.r,
                                                                     Body.GetComponent<Renderer>().material.color.g,
                                                                     Body.GetComponent<Renderer>().material.color.b,
                                                                     Vehicle.IsVirtual ? 0.5f : 1);

            // The other parts are only touched when the virtual flag changes.
            if (LastIsVirtual != Vehicle.IsVirtual)
            {
                if (FrontPart != null)
                {
                    FrontPart.GetComponent<Renderer>().material.color = new Color(FrontPart.GetComponent<Renderer>().material.color.r,
                                                                     FrontPart.GetComponent<Renderer>().material.color.g,
                                                                     FrontPart.GetComponent<Renderer>().material.color.b,
                                                                     Vehicle.IsVirtual ? 0.5f : 1);
                }

                if (FrontScreen != null)
                {
                    FrontScreen.GetComponent<Renderer>().material.color = new Color(FrontScreen.GetComponent<Renderer>().material.color.r,
                                                                     FrontScreen.GetComponent<Renderer>().material.color.g,
                                                                     FrontScreen.GetComponent<Renderer>().material.color.b,
                                                                     Vehicle.IsVirtual ? 0.5f : 1);
                }

                if (RightLamp != null)
                {
                    RightLamp.GetComponent<Renderer>().material.color = new Color(RightLamp.GetComponent<Renderer>().material.color.r,
                                                                     RightLamp.GetComponent<Renderer>().material.color.g,
                                                                     RightLamp.GetComponent<Renderer>().material.color.b,
                                                                     Vehicle.IsVirtual ? 0.5f : 1);
                }

                if (LeftLamp != null)
                {
                    LeftLamp.GetComponent<Renderer>().material.color = new Color(LeftLamp.GetComponent<Renderer>().material.color.r,
                                                                     LeftLamp.GetComponent<Renderer>().material.color.g,
                                                                     LeftLamp.GetComponent<Renderer>().material.color.b,
                                                                     Vehicle.IsVirtual ? 0.5f : 1);
                }

                LastIsVirtual = Vehicle.IsVirtual;
            }


            //Update Model Dimensions
            if (!Vehicle.HasTwoDirections && Vehicle.HasAdjustableSpeed)
            {
                // The three branches cover every combination of the two flags: bidirectional
                // vehicles with adjustable speed get half of VehicleWidthInMM per axis and all
                // others get the full width, so a width of 40 gives 20 against 40.
                Dimensions = new Vector3(GameConstants.VehicleWidthInMM, GameConstants.VehicleWidthInMM, GameConstants.VehicleWidthInMM);
            }
            //Bidirectional Autos
            else if (Vehicle.HasTwoDirections && Vehicle.HasAdjustableSpeed)
            {
                Dimensions = new Vector3(GameConstants.VehicleWidthInMM / 2, GameConstants.VehicleWidthInMM / 2, GameConstants.VehicleWidthInMM / 2);
            }
            else if (!Vehicle.HasAdjustableSpeed)
            {
                Dimensions = new Vector3(GameConstants.VehicleWidthInMM, GameConstants.VehicleWidthInMM, GameConstants.VehicleWidthInMM);
            }

            if (transform.localScale != Dimensions)
            {
                transform.localScale = Dimensions;
            }

            //Update Light State
            if (RightLamp != null && LeftLamp != null && RightLampLight != null && LeftLampLight != null)
            {
                // When Functions[0] is set, both lamps turn yellow and both lights go to intensity
                // 2.5; otherwise the lamps are white and the lights off, and an empty Functions
                // array counts as off. Lamp alpha follows the virtual flag here too, on every
                // frame.
                if (Vehicle.Functions.Length > 0 && Vehicle.Functions[0] == true)
                {
                    RightLamp.GetComponent<Renderer>().material.color = new Color(Color.yellow.r, Color.yellow.g, Color.yellow.b, Vehicle.IsVirtual ? 0.5f : 1);
                    LeftLamp.GetComponent<Renderer>().material.color = new Color(Color.yellow.r, Color.yellow.g, Color.yellow.b, Vehicle.IsVirtual ? 0.5f : 1);

                    RightLampLight.GetComponent<Light>().intensity = 2.5f;
                    LeftLampLight.GetComponent<Light>().intensity = 2.5f;
                }
                else
                {
                    RightLamp.GetComponent<Renderer>().material.color = new Color(Color.white.r, Color.white.g, Color.white.b, Vehicle.IsVirtual ? 0.5f : 1);
                    LeftLamp.GetComponent<Renderer>().material.color = new Color(Color.white.r, Color.white.g, Color.white.b, Vehicle.IsVirtual ? 0.5f : 1);

                    RightLampLight.GetComponent<Light>().intensity = 0;
                    LeftLampLight.GetComponent<Light>().intensity = 0;
                }
            }

            if (Vehicle.GUIState == VehicleInGUIStates.Minimized)
            {
                // A minimized vehicle is moved to (9999, 9999, 9999) instead of being hidden, and
                // its smoothing state is left as it was.
                transform.position = new Vector3(9999, 9999, 9999);
            }
            else
            {
                // Vehicles without two directions get 9 added to Z before conversion.
                Vector3 measuredPosition = Utility.ConvertToLeftHandedCoordinateSet(Vehicle.X, Vehicle.Y, Vehicle.Z + (!Vehicle.HasTwoDirections ? 9f : 0f));

                if (Time.time > TimeStampLastMeasurement + GameConstants.FrameDataUpdateIntervalSec * 2)
                {
                    //after 2 frame whitout position info: stop moving
                    PredictedPosition = measuredPosition;
                }
                else if (Time.time > TimeStampLastChangedPosition + GameConstants.FrameDataUpdateIntervalSec * 4)
                {
                    //after 4 frame withot new position: also stop moving
                    CurrentPosition = measuredPosition;
                    PredictedPosition = CurrentPosition;
                    TimeStampLastChangedPosition = Time.time;
                }

                // The comparison is against CurrentPosition, which after a non-first update holds
                // the drawn position, so this branch keeps running on later frames while the drawn
                // and reported positions differ.
                if (measuredPosition != CurrentPosition) //if position changes
                {
                    LastMeasuredPosition = CurrentPosition;

                    if (IsFirstTime)
                    {
                        CurrentPosition = measuredPosition;
                        PredictedPosition = CurrentPosition;
                    }
                    else
                    {
                        // measuredPosition - (measuredPosition - currentRealPos) equals
                        // currentRealPos, so interpolation restarts from the drawn spot. Example:
                        // previous CurrentPosition (10,0,0), drawn at (12,0,0), reported (20,0,0)
                        // gives CurrentPosition (12,0,0) and PredictedPosition 12 + (20 - 10) =
                        // (22,0,0).
                        Vector3 currentRealPos = transform.position;
                        Vector3 measuredMovement = measuredPosition - currentRealPos;
                        CurrentPosition = measuredPosition - measuredMovement;
                        PredictedPosition = currentRealPos + (measuredPosition - LastMeasuredPosition);
                    }


                    // IsFirstTime is only cleared here, so a vehicle minimized from the start
                    // still snaps on its first shown frame.
                    TimeStampLastMeasurement = Time.time;
                    TimeStampLastChangedPosition = Time.time;
                    IsFirstTime = false;
                }

                //Interpolate the vehicle position between the last position and predicted next position
                transform.position = Vector3.Lerp(CurrentPosition, PredictedPosition, (float)Math.Min((Time.deltaTime / (GameConstants.FrameDataUpdateIntervalSec)), 1.0));

                // ------ calculate rotation angle relative to 2 frames given vectors
                float angle = (float)(System.Math.Atan2(Vehicle.DirectionX, Vehicle.DirectionY) * 180 / Math.PI + 90);
                // The angle is atan2(DirectionX, DirectionY) in degrees plus 90, about the z axis:
                // direction (0,1) gives 90 and (1,0) gives 180. The Lerp factor above is deltaTime
                // divided by FrameDataUpdateIntervalSec, capped at 1; a 0.016 s frame against a
                // 0.1 s interval places the vehicle 16% of the way to PredictedPosition.
                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            }
        }


    }
}
