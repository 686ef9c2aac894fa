/*
 * Runs a touch-driven moon-landing game. A state machine in _gameState moves between menus, a
 * background-thread load, live flight, pause, replay and unload, and each Update sends touches to
 * the active menu before it simulates or replays the lander. Flight simulation writes lander,
 * camera, signal, score and replay state into fields that Draw reads to render a lander shadow
 * map, sky, terrain, rocks, lander, exhausts, HUD, overlays and menus, in that order. LoadGame and
 * UnloadGame run on _loadingThread while Update polls it. Sounds are grouped and looked up by ID,
 * and a voice callout is dropped while another voice line is playing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using PeriluneCore.Craft;
using PeriluneCore.Craft.Enums;
using PeriluneCore.Environment;
using PeriluneCore.Replay;
using PeriluneCore.UserInterface;
using PeriluneCore.UserInterface.Enums;
using PeriluneCore.Utility;
using PeriluneCore.Utility.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CameraMode = PeriluneCore.Utility.Enums.CameraMode;

namespace PeriluneCore;

/// <summary>
/// Owns the game state, the loaded assets and the per-frame loop. Update and Draw share the fields
/// below, and Update is the only writer of lander and camera state outside the load thread.
/// </summary>
public class PeriluneGame : Game
{
    /// <summary>
    /// Width and height in pixels of the square render target that DrawLanderShadowMap fills each
    /// frame. The terrain, scenery and lander effects all sample that target as
    /// SpacecraftShadowMapTexture.
    /// </summary>
    private const int ShadowMapSize = 1024;

    private readonly GraphicsDeviceManager _graphics;
    /// <summary>
    /// Multiplier applied to sprite and text scales, HUD line sizes and readout offsets. Touch drag
    /// deltas and zoom deltas are divided by it, so the same physical gesture gives the same camera
    /// change at any scale.
    /// </summary>
    private readonly float _pixelScale;
    /// <summary>
    /// Lunar gravity in units per second squared, pointing down the world Y axis. It is applied
    /// both to the lander and to the EVA camera reference point.
    /// </summary>
    private readonly Vector3 _gravityAcceleration = new Vector3(0, -1.62f, 0);
    /// <summary>
    /// Captured in Initialize before any change. Loading and unloading set TargetElapsedTime to 150
    /// ms, and Update restores this value once the worker thread has finished.
    /// </summary>
    private TimeSpan _defaultTargetElapsedTime;
    private MoonHeightProvider _moonHeightProvider;
    private World _world;
    private Spacecraft _lander;
    private Camera _camera;
    /// <summary>
    /// Recomputed every simulated frame by UpdateLightViewMatrix so that the light camera follows
    /// the lander. It is combined with _lightProjectionMatrix for every shadow lookup.
    /// </summary>
    private Matrix _lightViewMatrix;
    private Matrix _lightProjectionMatrix;
    /// <summary>
    /// Orthographic projection for the dust mask, which the terrain effect projects straight down
    /// from below the lander.
    /// </summary>
    private Matrix _dustProjectionMatrix;
    private Effect _terrainLowEffect;
    private Effect _terrainMediumEffect;
    private Effect _terrainHighEffect;
    private Effect _sceneryObjectEffect;
    private Effect _shadowMapEffect;
    private Effect _spacecraftLowEffect;
    private Effect _spacecraftHighEffect;
    private Effect _emissiveEffect;
    private Texture2D _moonTexture;
    private Texture2D _moonDetailTexture;
    private Texture2D _rockTexture;
    private Texture2D _sunTexture;
    private Texture2D _starTexture;
    private Texture2D _exhaustTexture;
    private Texture2D _dustMaskTexture;
    private Texture2D _velocityCrosshairTexture;
    private Texture2D _landingMarkerTexture;
    private Texture2D _hudCrosshairTexture;
    private Texture2D _hudLineTexture;
    private Texture2D _cameraNoiseTexture;
    private Texture2D _menuImageTexture;
    private Texture2D _menuIconsTexture;
    private Texture2D _menuAerialMapTexture;
    private Model _exhaustModel;
    private Model _rock1Model;
    private SpriteBatch _spriteBatch;
    private SpriteFont _menuFont;
    private SpriteFont _readoutFont;
    /// <summary>
    /// Every sound group, voice lines included. UpdateInGameSoundEffects walks this list each
    /// frame, and RequestInGameSoundEffectGroup finds a group in it by ID.
    /// </summary>
    private List<InGameSoundEffectGroup> _allInGameSoundEffectGroups;
    /// <summary>
    /// Subset of _allInGameSoundEffectGroups holding the spoken callouts. Membership decides
    /// whether a request can be suppressed while another voice line plays.
    /// </summary>
    private List<InGameSoundEffectGroup> _voiceInGameSoundEffectGroups;
    private Color _menuTextColour;
    private Color _readoutColour;
    private Random _random;
    /// <summary>
    /// Seconds of simulation advanced in the current Update. Zero marks a frozen frame (crash, lost
    /// signal, end of replay), and the exhaust flicker, loop volumes, noise scroll and touchdown
    /// fade all check for it.
    /// </summary>
    private float _simTimeDelta;
    /// <summary>
    /// Fuel percent seen on the previous simulated frame. A callout fires only when the value
    /// crosses a threshold between that frame and the current one.
    /// </summary>
    private float _landerPreviousFuelPercent;
    /// <summary>
    /// Radio altitude from the previous simulated frame, used the same way as the fuel value to
    /// detect altitude threshold crossings.
    /// </summary>
    private float _landerPreviousRadioAltitude;
    /// <summary>
    /// Up vector for the dust mask view. Update rotates it about the world Y axis by _simTimeDelta
    /// radians each frame, so the mask turns at one radian per simulated second.
    /// </summary>
    private Vector3 _dustBlastRotationVector;
    /// <summary>
    /// Source rectangle offset into the tiled camera noise texture. It is re-randomised to 0–255
    /// each frame while the simulation advances, which makes the static shift.
    /// </summary>
    private int _cameraNoiseScrollX;
    private int _cameraNoiseScrollY;
    /// <summary>
    /// Clamped from 0 to 1 by the position test at the end of the flight update. Below 1,
    /// DrawOverlays fades noise in with opacity 1 minus this value.
    /// </summary>
    private float _cameraSignalStrength;
    /// <summary>
    /// Simulated seconds spent with signal strength exactly 0. It returns to 0 as soon as the
    /// strength rises, and at 5 or more the flight freezes and the signal-lost message shows.
    /// </summary>
    private float _cameraSignalLossTimer;
    /// <summary>
    /// Worst leg force, normal speed and lateral speed seen at touchdown while flying live.
    /// CalculateScore turns them into points.
    /// </summary>
    private ScoreParameters _scoreParameters;
    /// <summary>
    /// Simulated seconds the lander has stayed in contact and nearly still. Any frame that fails
    /// the stillness test resets it to 0.
    /// </summary>
    private float _scoreTimer;
    /// <summary>
    /// Set once the landing has been scored. After that, the controls are ignored, the lander is
    /// held still and recording stops.
    /// </summary>
    private bool _registeredSuccessfulLanding;
    private HudMode _hudMode;
    /// <summary>
    /// Recording of the current flight as keyframes of frames. It is built during Running and
    /// played back in Replay.
    /// </summary>
    private ReplayData _activeReplayData;
    /// <summary>
    /// Index of the keyframe that replay is playing.
    /// </summary>
    private int _activeReplayKeyframe;
    /// <summary>
    /// Index of the frame within the active keyframe. Frame 0 also restores the full lander state
    /// from that keyframe.
    /// </summary>
    private int _activeReplayFrame;
    /// <summary>
    /// Live lander state saved when replay is first entered from pause. Resume writes it back and
    /// then clears it.
    /// </summary>
    private Keyframe _resumeStateKeyframe;
    private float _starScaleFactor;
    private GameState _gameState;
    private MainMenu _mainMenu;
    private FlightSetupMenu _flightSetupMenu;
    private SettingsMenu _settingsMenu;
    private LoadingMenu _loadingMenu;
    private ControlsMenu _controlsMenu;
    private PauseMenu _pauseMenu;
    /// <summary>
    /// Colour target with a 24-bit depth buffer that receives the lander rendered from the light.
    /// It is cleared to white before each shadow pass.
    /// </summary>
    private RenderTarget2D _landerShadowMapRenderTarget;
    /// <summary>
    /// Worker thread running LoadGame or UnloadGame. Update checks IsAlive to leave the Loading or
    /// Unloading state.
    /// </summary>
    private Thread _loadingThread;

    /// <summary>
    /// Requests a full-screen back buffer at the current display mode's resolution, landscape
    /// orientations only, with multisampling preferred. pixelScale defaults to 1.
    /// </summary>
    public PeriluneGame(float pixelScale = 1)
    {
        _graphics = new GraphicsDeviceManager(this) { PreferMultiSampling = true };
        _pixelScale = pixelScale;

        Content.RootDirectory = "Content";
        _graphics.IsFullScreen = true;
        _graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
        _graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
        _graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
    }

    /// <summary>
    /// Raised with SettingChangedEventArgs that wrap _settingsMenu.Parameters whenever the settings
    /// menu reports a change on release.
    /// </summary>
    public event EventHandler SettingChangedEvent;

    /// <summary>
    /// Raised when the main menu returns Help. The game state does not change.
    /// </summary>
    public event EventHandler HelpRequestedEvent;

    /// <summary>
    /// Handed to the SettingsMenu constructor in LoadContent, so it has to be assigned before the
    /// framework calls LoadContent.
    /// </summary>
    public SettingsParameters InitialSettingsParameters { get; set; }

    /// <summary>
    /// Fills the lander created in Initialize with its model and colour, normal, specular and
    /// environment maps. DrawLander binds the last three only at high spacecraft detail.
    /// </summary>
    private void LoadLander()
    {
        _lander.Model = Content.Load<Model>("Models/Lander");
        _lander.Texture = Content.Load<Texture2D>("Textures/lander");
        _lander.NormalMapTexture = Content.Load<Texture2D>("Textures/landerNormalMap");
        _lander.SpecularMapTexture = Content.Load<Texture2D>("Textures/landerSpecularMap");
        _lander.EnvironmentMapTexture = Content.Load<TextureCube>("Textures/environmentMap");
    }

    /// <summary>
    /// Loads the exhaust model and points every mesh part at _emissiveEffect, so LoadContent has to
    /// load that effect first. DrawExhausts then only sets parameters on it.
    /// </summary>
    private void LoadExhaust()
    {
        _exhaustModel = Content.Load<Model>("Models/Exhaust");
        foreach (ModelMesh modelMesh in _exhaustModel.Meshes)
        {
            foreach (ModelMeshPart modelMeshPart in modelMesh.MeshParts)
            {
                modelMeshPart.Effect = _emissiveEffect;
            }
        }
    }

    /// <summary>
    /// Same pattern for the rock model with _sceneryObjectEffect. Every rock built by
    /// GetLandingSiteSceneryObjects shares this model and its effect instance.
    /// </summary>
    private void LoadSceneryObjects()
    {
        _rock1Model = Content.Load<Model>("Models/Rock1");
        foreach (ModelMesh modelMesh in _rock1Model.Meshes)
        {
            foreach (ModelMeshPart modelMeshPart in modelMesh.MeshParts)
            {
                modelMeshPart.Effect = _sceneryObjectEffect;
            }
        }
    }

    /// <summary>
    /// Loads every sound and builds the groups. Each voice group holds two or three recorded
    /// variants. The two numeric arguments go to InGameSoundEffectGroup unchanged, and the last
    /// argument is true only for the breathing, engine and RCS groups, which
    /// UpdateInGameSoundEffects restarts whenever they stop and controls through volume.
    /// </summary>
    private void LoadSounds()
    {
        SoundEffect voiceCommenceDescentSound1 = Content.Load<SoundEffect>("Sounds/voiceCommenceDescent1");
        SoundEffect voiceCommenceDescentSound2 = Content.Load<SoundEffect>("Sounds/voiceCommenceDescent2");
        SoundEffect voiceCommenceDescentSound3 = Content.Load<SoundEffect>("Sounds/voiceCommenceDescent3");
        SoundEffect voiceContactSound1 = Content.Load<SoundEffect>("Sounds/voiceContact1");
        SoundEffect voiceContactSound2 = Content.Load<SoundEffect>("Sounds/voiceContact2");
        SoundEffect voiceOneThousandSound1 = Content.Load<SoundEffect>("Sounds/voiceOneThousand1");
        SoundEffect voiceOneThousandSound2 = Content.Load<SoundEffect>("Sounds/voiceOneThousand2");
        SoundEffect voiceSevenFiftySound1 = Content.Load<SoundEffect>("Sounds/voiceSevenFifty1");
        SoundEffect voiceSevenFiftySound2 = Content.Load<SoundEffect>("Sounds/voiceSevenFifty2");
        SoundEffect voiceFiveHundredSound1 = Content.Load<SoundEffect>("Sounds/voiceFiveHundred1");
        SoundEffect voiceFiveHundredSound2 = Content.Load<SoundEffect>("Sounds/voiceFiveHundred2");
        SoundEffect voiceTwoFiftySound1 = Content.Load<SoundEffect>("Sounds/voiceTwoFifty1");
        SoundEffect voiceTwoFiftySound2 = Content.Load<SoundEffect>("Sounds/voiceTwoFifty2");
        SoundEffect voiceOneHundredSound1 = Content.Load<SoundEffect>("Sounds/voiceOneHundred1");
        SoundEffect voiceOneHundredSound2 = Content.Load<SoundEffect>("Sounds/voiceOneHundred2");
        SoundEffect voiceFiftySound1 = Content.Load<SoundEffect>("Sounds/voiceFifty1");
        SoundEffect voiceFiftySound2 = Content.Load<SoundEffect>("Sounds/voiceFifty2");
        SoundEffect voiceTwentyFiveSound1 = Content.Load<SoundEffect>("Sounds/voiceTwentyFive1");
        SoundEffect voiceTwentyFiveSound2 = Content.Load<SoundEffect>("Sounds/voiceTwentyFive2");
        SoundEffect voiceTenSound1 = Content.Load<SoundEffect>("Sounds/voiceTen1");
        SoundEffect voiceTenSound2 = Content.Load<SoundEffect>("Sounds/voiceTen2");
        SoundEffect voiceFiveSound1 = Content.Load<SoundEffect>("Sounds/voiceFive1");
        SoundEffect voiceFiveSound2 = Content.Load<SoundEffect>("Sounds/voiceFive2");
        SoundEffect voiceFuelSeventyFiveSound1 = Content.Load<SoundEffect>("Sounds/voiceFuelSeventyFive1");
        SoundEffect voiceFuelSeventyFiveSound2 = Content.Load<SoundEffect>("Sounds/voiceFuelSeventyFive2");
        SoundEffect voiceFuelFiftySound1 = Content.Load<SoundEffect>("Sounds/voiceFuelFifty1");
        SoundEffect voiceFuelFiftySound2 = Content.Load<SoundEffect>("Sounds/voiceFuelFifty2");
        SoundEffect voiceFuelTwentyFiveSound1 = Content.Load<SoundEffect>("Sounds/voiceFuelTwentyFive1");
        SoundEffect voiceFuelTwentyFiveSound2 = Content.Load<SoundEffect>("Sounds/voiceFuelTwentyFive2");
        SoundEffect voiceFuelTenSound1 = Content.Load<SoundEffect>("Sounds/voiceFuelTen1");
        SoundEffect voiceFuelTenSound2 = Content.Load<SoundEffect>("Sounds/voiceFuelTen2");
        SoundEffect breathingSound = Content.Load<SoundEffect>("Sounds/breathing");
        SoundEffect engineSound = Content.Load<SoundEffect>("Sounds/engine");
        SoundEffect rcsSound = Content.Load<SoundEffect>("Sounds/rcs");
        SoundEffect crashSound = Content.Load<SoundEffect>("Sounds/crash");
        SoundEffect successSound = Content.Load<SoundEffect>("Sounds/success");
        // These fifteen groups are the callouts: commence descent, contact, nine altitude marks
        // and four fuel marks. Any of them is dropped while one of them is already playing.
        _voiceInGameSoundEffectGroups =
        [
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceCommenceDescent,
                [
                    voiceCommenceDescentSound1,
                    voiceCommenceDescentSound2,
                    voiceCommenceDescentSound3
                ],
                0,
                0,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceContact,
                [
                    voiceContactSound1,
                    voiceContactSound2
                ],
                60,
                60,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceOneThousand,
                [
                    voiceOneThousandSound1,
                    voiceOneThousandSound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceSevenFifty,
                [
                    voiceSevenFiftySound1,
                    voiceSevenFiftySound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceFiveHundred,
                [
                    voiceFiveHundredSound1,
                    voiceFiveHundredSound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceTwoFifty,
                [
                    voiceTwoFiftySound1,
                    voiceTwoFiftySound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceOneHundred,
                [
                    voiceOneHundredSound1,
                    voiceOneHundredSound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceFifty,
                [
                    voiceFiftySound1,
                    voiceFiftySound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceTwentyFive,
                [
                    voiceTwentyFiveSound1,
                    voiceTwentyFiveSound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceTen,
                [
                    voiceTenSound1,
                    voiceTenSound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceFive,
                [
                    voiceFiveSound1,
                    voiceFiveSound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceFuelSeventyFive,
                [
                    voiceFuelSeventyFiveSound1,
                    voiceFuelSeventyFiveSound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceFuelFifty,
                [
                    voiceFuelFiftySound1,
                    voiceFuelFiftySound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceFuelTwentyFive,
                [
                    voiceFuelTwentyFiveSound1,
                    voiceFuelTwentyFiveSound2
                ],
                5,
                10,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.VoiceFuelTen,
                [
                    voiceFuelTenSound1,
                    voiceFuelTenSound2
                ],
                5,
                10,
                false
            )
        ];
        // Starts with every voice group, then adds breathing, engine, RCS, crash and success.
        // Lookups use First by ID, so a requested ID missing from this list throws, and a
        // duplicated ID would only ever reach its first entry.
        _allInGameSoundEffectGroups =
        [
            ..
            _voiceInGameSoundEffectGroups,
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.Breathing,
                [
                    breathingSound
                ],
                0,
                0,
                true
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.Engine,
                [
                    engineSound
                ],
                0,
                0,
                true
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.Rcs,
                [
                    rcsSound
                ],
                0,
                0,
                true
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.Crash,
                [
                    crashSound
                ],
                60,
                60,
                false
            ),
            new InGameSoundEffectGroup
            (
                InGameSoundEffectGroupID.Success,
                [
                    successSound
                ],
                60,
                60,
                false
            )
        ];
    }

    /// <summary>
    /// Stretches the 1×1 line texture from start to end. Length is the segment length and rotation
    /// is its atan2 angle, for example start (0,0) and end (30,40) give length 50 and about 0.927
    /// radians. Origin (0, 0.5) is in source texels, so the line's thickness is centred on the
    /// start point.
    /// </summary>
    private void DrawLine(Vector2 start, Vector2 end, int thickness)
    {
        Vector2 delta = end - start;
        _spriteBatch.Draw(_hudLineTexture, new Rectangle((int)start.X, (int)start.Y, (int)delta.Length(), thickness),
            null, Color.White, (float)Math.Atan2(delta.Y, delta.X), new Vector2(0, 0.5f), SpriteEffects.None, 0);
    }

    /// <summary>
    /// Draws a line of the given length centred on centrePosition. Origin (0.5, 0.5) of the 1×1
    /// texture maps to the middle of the destination rectangle, which is why the pitch ladder rungs
    /// sit centred on their projected points.
    /// </summary>
    private void DrawLine(Vector2 centrePosition, float angle, int length, int thickness)
    {
        _spriteBatch.Draw(_hudLineTexture,
            new Rectangle((int)centrePosition.X, (int)centrePosition.Y, length, thickness),
            null, Color.White, angle, new Vector2(0.5f, 0.5f), SpriteEffects.None, 0);
    }

    /// <summary>
    /// Renders the visible terrain chunks with the effect chosen by the terrain detail setting.
    /// Every chunk shares one static index buffer, and only chunks whose bounding box meets the
    /// camera frustum are drawn.
    /// </summary>
    private void DrawTerrain()
    {
        // Outside free flight the detail texture reaches 500 units. In free flight the factor (60
        // − FOV) / 55 is 0 at the starting field of view of 60 and 1 at 5, so zooming in pushes
        // the detail distance toward 1500.
        float detailTextureDrawDistance = _camera.Mode != CameraMode.FreeFlight
            ? 500
            : Globals.LinearInterpolate(500, 1500, (60 - _camera.FreeFlightFieldOfView) / 55);
        // Low and Medium choose their own effects, and any other terrain detail value falls
        // through to the high effect.
        Effect terrainEffect = _settingsMenu.Parameters.TerrainDetail == TerrainDetailSettingsValue.Low
            ? _terrainLowEffect
            : _settingsMenu.Parameters.TerrainDetail == TerrainDetailSettingsValue.Medium
                ? _terrainMediumEffect
                : _terrainHighEffect;
        terrainEffect.CurrentTechnique = terrainEffect.Techniques["TerrainTechnique"];
        terrainEffect.Parameters["ViewProjection"].SetValue(_camera.ViewMatrix * _camera.ProjectionMatrix);
        terrainEffect.Parameters["LightViewProjection"].SetValue(_lightViewMatrix * _lightProjectionMatrix);
        terrainEffect.Parameters["LightPower"].SetValue(_world.Light.Power);
        terrainEffect.Parameters["AmbientLightPower"].SetValue(_world.Light.AmbientPower);
        terrainEffect.Parameters["DetailTextureDrawDistance"].SetValue(detailTextureDrawDistance);
        terrainEffect.Parameters["LightDirection"].SetValue(_world.Light.Direction);
        terrainEffect.Parameters["TerrainTexture"].SetValue(_moonTexture);
        terrainEffect.Parameters["TerrainDetailTexture"].SetValue(_moonDetailTexture);
        terrainEffect.Parameters["SpacecraftShadowMapTexture"].SetValue(_landerShadowMapRenderTarget);
        // Dust parameters are bound only for Medium and High, so the low terrain effect never
        // receives them.
        if (_settingsMenu.Parameters.TerrainDetail == TerrainDetailSettingsValue.Medium ||
            _settingsMenu.Parameters.TerrainDetail == TerrainDetailSettingsValue.High)
        {
            // Dust is centred 1.8 units below the lander origin along its up axis, the same offset
            // DrawExhausts uses for the main engine plume.
            Vector3 dustBlastBasePoint =
                _lander.State.Position - 1.8f * _lander.State.Orientation.Up;
            // Height of the blast point above the terrain grid, clamped at 0 below so that a point
            // inside the ground counts as being on the surface.
            float altitudeAboveSurface =
                dustBlastBasePoint.Y - _world.GetGridHeight(dustBlastBasePoint);
            if (altitudeAboveSurface < 0)
            {
                altitudeAboveSurface = 0;
            }

            // Altitude term is 1 at or below 20 and 0 at or above 50. Thrust term reaches 1 at 30%
            // thrust. Altitude 35 and 15% thrust give 0.5 × 0.5 = 0.25.
            float dustFactor = Globals.Clamp((50 - altitudeAboveSurface) / 30, 0, 1) *
                               Globals.Clamp(_lander.State.EngineThrustPercent / 30, 0, 1);
            // Looks straight down from the blast point. The rotating up vector spins the projected
            // mask about the vertical axis.
            Matrix dustView =
                Matrix.CreateLookAt(dustBlastBasePoint, dustBlastBasePoint - Vector3.UnitY,
                    _dustBlastRotationVector);
            terrainEffect.Parameters["DustViewProjection"].SetValue(dustView * _dustProjectionMatrix);
            terrainEffect.Parameters["DustFactor"].SetValue(dustFactor);
            terrainEffect.Parameters["DustMaskTexture"].SetValue(_dustMaskTexture);
        }

        // Bound once for all chunks, since each chunk supplies only its own vertex buffer.
        GraphicsDevice.Indices = TerrainChunk.IndexBuffer;
        foreach (EffectPass pass in terrainEffect.CurrentTechnique.Passes)
        {
            pass.Apply();
            foreach (TerrainChunk terrainChunk in _world.TerrainChunks.Where(c =>
                         _camera.Frustum.Intersects(c.BoundingBox)))
            {
                GraphicsDevice.SetVertexBuffer(terrainChunk.VertexBuffer);
                // Triangle list, so the primitive count is the index count divided by 3.
                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                    TerrainChunk.IndexBuffer.IndexCount / 3);
                // Unbinds each chunk's vertex buffer before the next chunk is set. The index
                // buffer is cleared after the passes.
                GraphicsDevice.SetVertexBuffer(null);
            }
        }

        GraphicsDevice.Indices = null;
    }

    /// <summary>
    /// Draws each scenery object with its own scale, Y rotation and position. The effect instance
    /// is shared, so every parameter is reset immediately before each mesh Draw.
    /// </summary>
    private void DrawSceneryObjects()
    {
        foreach (SceneryObject sceneryObject in _world.SceneryObjects)
        {
            // With row-vector matrices the object is scaled first, then turned about Y, then moved
            // into place.
            Matrix worldMatrix = Matrix.CreateScale(sceneryObject.Scale) *
                                 Matrix.CreateRotationY(sceneryObject.RotationY) *
                                 Matrix.CreateTranslation(sceneryObject.Position);
            foreach (ModelMesh modelMesh in sceneryObject.Model.Meshes)
            {
                foreach (Effect effect in modelMesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["SceneryObjectTechnique"];
                    effect.Parameters["World"].SetValue(worldMatrix);
                    effect.Parameters["WorldViewProjection"]
                        .SetValue(worldMatrix * _camera.ViewMatrix * _camera.ProjectionMatrix);
                    effect.Parameters["LightWorldViewProjection"]
                        .SetValue(worldMatrix * _lightViewMatrix * _lightProjectionMatrix);
                    effect.Parameters["LightPower"].SetValue(_world.Light.Power);
                    // Scenery gets 0.2 more ambient light than the terrain and lander receive from
                    // the same light.
                    effect.Parameters["AmbientLightPower"].SetValue(_world.Light.AmbientPower + 0.2f);
                    effect.Parameters["LightDirection"].SetValue(_world.Light.Direction);
                    effect.Parameters["SceneryObjectTexture"].SetValue(sceneryObject.Texture);
                    effect.Parameters["SpacecraftShadowMapTexture"].SetValue(_landerShadowMapRenderTarget);
                }

                modelMesh.Draw();
            }
        }
    }

    /// <summary>
    /// Draws the stars and the sun as screen-space sprites using a rotation-only view. Keeping the
    /// eye at the origin means camera translation never moves them, as if they were infinitely far
    /// away.
    /// </summary>
    private void DrawSky()
    {
        Matrix cameraRotationMatrix = Matrix.CreateLookAt(Vector3.Zero, _camera.LookDirection, _camera.UpDirection);
        _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);
        // StarScale Zero skips the stars entirely, and _starScaleFactor is 1 in that case anyway.
        if (_settingsMenu.Parameters.StarScale != StarScaleSettingsValue.Zero)
        {
            // Only stars in front of the camera are projected. Viewport.Project would otherwise
            // also give screen positions for points behind the eye.
            foreach (Star star in _world.StarDome.Stars.Where(s =>
                         Vector3.Dot(_camera.LookDirection, s.DomePosition) > 0))
            {
                Vector3 position = GraphicsDevice.Viewport.Project(star.DomePosition, _camera.ProjectionMatrix,
                    cameraRotationMatrix, Matrix.Identity);
                // Star positions are cast to whole pixels, so the one-texel sprites land on pixel
                // boundaries.
                _spriteBatch.Draw(_starTexture, new Vector2((int)position.X, (int)position.Y), null, star.Colour, 0,
                    Vector2.Zero, _starScaleFactor, SpriteEffects.None, 0);
            }
        }

        // The sun sits opposite the light direction and, like the stars, is drawn only when it is
        // in front of the camera.
        if (Vector3.Dot(_camera.LookDirection, -_world.Light.Direction) > 0)
        {
            Vector3 position = GraphicsDevice.Viewport.Project(-_world.Light.Direction, _camera.ProjectionMatrix,
                cameraRotationMatrix, Matrix.Identity);
            // Origin (128,128) is the sprite's centre point in texels, so the sun is centred on
            // its projected position and scaled by _pixelScale.
            _spriteBatch.Draw(_sunTexture, new Vector2(position.X, position.Y), null, Color.White, 0,
                new Vector2(128, 128), _pixelScale, SpriteEffects.None, 0);
        }

        _spriteBatch.End();
        // SpriteBatch changes the device blend and depth states, and the 3D passes that follow
        // need opaque blending and depth testing.
        GraphicsDevice.BlendState = BlendState.Opaque;
        GraphicsDevice.DepthStencilState = DepthStencilState.Default;
    }

    /// <summary>
    /// Renders the lander from the light into the bound shadow target. The mesh effects are swapped
    /// to the shadow effect each frame because DrawLander swaps them back.
    /// </summary>
    private void DrawLanderShadowMap()
    {
        foreach (ModelMesh modelMesh in _lander.Model.Meshes)
        {
            foreach (ModelMeshPart modelMeshPart in modelMesh.MeshParts)
            {
                modelMeshPart.Effect = _shadowMapEffect;
            }
        }

        foreach (ModelMesh modelMesh in _lander.Model.Meshes)
        {
            // Body placement: the orientation is applied first, then the translation to the lander
            // position.
            Matrix worldMatrix = _lander.State.Orientation * Matrix.CreateTranslation(_lander.State.Position);
            // Mesh 0 is the body. Mesh i above 0 is moved by LandingLegs[i − 1]'s compression, so
            // the model's mesh order has to match the leg list built in Initialize.
            int modelMeshIndex = _lander.Model.Meshes.IndexOf(modelMesh);
            if (modelMeshIndex > 0)
            {
                LandingLeg landingLeg = _lander.LandingLegs[modelMeshIndex - 1];
                // The compression offset is applied in model space, before the lander transform,
                // so a leg slides along its own compression vector.
                worldMatrix = Matrix.CreateTranslation(landingLeg.CompressionValue * landingLeg.CompressionVector) *
                              worldMatrix;
            }

            foreach (Effect effect in modelMesh.Effects)
            {
                // Only the light transform is needed for the depth pass.
                effect.CurrentTechnique = effect.Techniques["ShadowMapTechnique"];
                effect.Parameters["LightWorldViewProjection"]
                    .SetValue(worldMatrix * _lightViewMatrix * _lightProjectionMatrix);
            }

            modelMesh.Draw();
        }
    }

    /// <summary>
    /// Draws the lander with the low or high spacecraft effect. It binds the effect to every mesh
    /// part first, and so undoes the shadow effect set earlier in the same frame.
    /// </summary>
    private void DrawLander()
    {
        // Any detail value other than Low uses the high effect.
        Effect spacecraftEffect = _settingsMenu.Parameters.SpacecraftDetail == SpacecraftDetailSettingsValue.Low
            ? _spacecraftLowEffect
            : _spacecraftHighEffect;
        foreach (ModelMesh modelMesh in _lander.Model.Meshes)
        {
            foreach (ModelMeshPart modelMeshPart in modelMesh.MeshParts)
            {
                modelMeshPart.Effect = spacecraftEffect;
            }
        }

        foreach (ModelMesh modelMesh in _lander.Model.Meshes)
        {
            // Same body and leg transforms as the shadow pass, so the shadow and the visible model
            // line up.
            Matrix worldMatrix = _lander.State.Orientation * Matrix.CreateTranslation(_lander.State.Position);
            int modelMeshIndex = _lander.Model.Meshes.IndexOf(modelMesh);
            if (modelMeshIndex > 0)
            {
                LandingLeg landingLeg = _lander.LandingLegs[modelMeshIndex - 1];
                worldMatrix = Matrix.CreateTranslation(landingLeg.CompressionValue * landingLeg.CompressionVector) *
                              worldMatrix;
            }

            foreach (Effect effect in modelMesh.Effects)
            {
                effect.CurrentTechnique = effect.Techniques["SpacecraftTechnique"];
                effect.Parameters["World"].SetValue(worldMatrix);
                effect.Parameters["WorldViewProjection"]
                    .SetValue(worldMatrix * _camera.ViewMatrix * _camera.ProjectionMatrix);
                effect.Parameters["LightWorldViewProjection"]
                    .SetValue(worldMatrix * _lightViewMatrix * _lightProjectionMatrix);
                effect.Parameters["LightPower"].SetValue(_world.Light.Power);
                effect.Parameters["AmbientLightPower"].SetValue(_world.Light.AmbientPower);
                effect.Parameters["LightDirection"].SetValue(_world.Light.Direction);
                effect.Parameters["SpacecraftTexture"].SetValue(_lander.Texture);
                effect.Parameters["SpacecraftShadowMapTexture"].SetValue(_landerShadowMapRenderTarget);
                // The high effect additionally takes specular, camera position, normal, specular
                // and environment maps. The low path never sets them.
                if (_settingsMenu.Parameters.SpacecraftDetail == SpacecraftDetailSettingsValue.High)
                {
                    effect.Parameters["SpecularExponent"].SetValue(_world.Light.SpecularExponent);
                    effect.Parameters["CameraPosition"].SetValue(_camera.Position);
                    effect.Parameters["SpacecraftNormalMapTexture"].SetValue(_lander.NormalMapTexture);
                    effect.Parameters["SpacecraftSpecularMapTexture"].SetValue(_lander.SpecularMapTexture);
                    effect.Parameters["SpacecraftEnvironmentMapTexture"].SetValue(_lander.EnvironmentMapTexture);
                }
            }

            modelMesh.Draw();
        }
    }

    /// <summary>
    /// Draws the main engine plume and any firing RCS plumes as camera-facing emissive billboards
    /// with non-premultiplied alpha blending, then restores opaque blending.
    /// </summary>
    private void DrawExhausts()
    {
        GraphicsDevice.BlendState = BlendState.NonPremultiplied;
        float exhaustScaleX = 2;
        // Plume length scales with thrust, for example 50% thrust gives a Y scale of 4 × 0.5 = 2.
        float exhaustScaleY = 4 * (_lander.State.EngineThrustPercent / 100f);
        float exhaustScaleZ = 2;
        // Each axis flickers randomly between 90% and 110% of its scale, but only while the
        // simulation advances, so frozen and paused frames keep a still plume.
        if (_simTimeDelta != 0)
        {
            exhaustScaleX *= 0.9f + _random.NextSingle() * 0.2f;
            exhaustScaleY *= 0.9f + _random.NextSingle() * 0.2f;
            exhaustScaleZ *= 0.9f + _random.NextSingle() * 0.2f;
        }

        Matrix engineExhaustScaleMatrix = Matrix.CreateScale(exhaustScaleX, exhaustScaleY, exhaustScaleZ);
        Vector3 primaryExhaustPosition = _lander.State.Position;
        float primaryExhaustOffset = 1.8f;
        // A constrained billboard turns about the lander's down axis toward the camera. The plume
        // therefore always points out of the descent engine, 1.8 units below the origin.
        Matrix primaryExhaustMatrix = engineExhaustScaleMatrix * Matrix.CreateConstrainedBillboard(
            primaryExhaustPosition - primaryExhaustOffset * _lander.State.Orientation.Up,
            _camera.Position, _lander.State.Orientation.Down, _camera.LookDirection, null);
        foreach (ModelMesh modelMesh in _exhaustModel.Meshes)
        {
            foreach (Effect effect in modelMesh.Effects)
            {
                effect.CurrentTechnique = effect.Techniques["EmissiveTechnique"];
                effect.Parameters["WorldViewProjection"]
                    .SetValue(primaryExhaustMatrix * _camera.ViewMatrix * _camera.ProjectionMatrix);
                // The main plume is tinted medium purple, and the RCS plumes further down use
                // white.
                effect.Parameters["TintColour"].SetValue(Color.MediumPurple.ToVector3());
                effect.Parameters["EmissiveTexture"].SetValue(_exhaustTexture);
            }

            modelMesh.Draw();
        }

        // Converts each signed axis value into a named usage with its magnitude. Axis 0 negative
        // is RightYaw and positive is LeftYaw, axis 1 is ForwardPitch or BackwardPitch, and axis 2
        // is LeftRoll or RightRoll. A zero axis adds nothing.
        Dictionary<RCSThrusterUsage, float> rcsTotalThrustPercents = [];
        if (_lander.State.RcsThrustPercents[0] < 0)
        {
            rcsTotalThrustPercents.Add(RCSThrusterUsage.RightYaw,
                Math.Abs(_lander.State.RcsThrustPercents[0]));
        }
        else if (_lander.State.RcsThrustPercents[0] > 0)
        {
            rcsTotalThrustPercents.Add(RCSThrusterUsage.LeftYaw, _lander.State.RcsThrustPercents[0]);
        }

        if (_lander.State.RcsThrustPercents[1] < 0)
        {
            rcsTotalThrustPercents.Add(RCSThrusterUsage.ForwardPitch,
                Math.Abs(_lander.State.RcsThrustPercents[1]));
        }
        else if (_lander.State.RcsThrustPercents[1] > 0)
        {
            rcsTotalThrustPercents.Add(RCSThrusterUsage.BackwardPitch, _lander.State.RcsThrustPercents[1]);
        }

        if (_lander.State.RcsThrustPercents[2] < 0)
        {
            rcsTotalThrustPercents.Add(RCSThrusterUsage.LeftRoll,
                Math.Abs(_lander.State.RcsThrustPercents[2]));
        }
        else if (_lander.State.RcsThrustPercents[2] > 0)
        {
            rcsTotalThrustPercents.Add(RCSThrusterUsage.RightRoll, _lander.State.RcsThrustPercents[2]);
        }

        // Each thruster fires at the largest percentage among the usages it serves. With pitch at
        // −60 and roll at +40, a thruster serving ForwardPitch and RightRoll shows 60.
        foreach (RCSThruster rcsThruster in _lander.RCSThrusters)
        {
            float thrustPercent = 0;
            foreach (KeyValuePair<RCSThrusterUsage, float> rcsTotalThrustPercent in rcsTotalThrustPercents)
            {
                if (rcsThruster.Usage.Contains(rcsTotalThrustPercent.Key) &&
                    rcsTotalThrustPercent.Value > thrustPercent)
                {
                    thrustPercent = rcsTotalThrustPercent.Value;
                }
            }

            if (thrustPercent > 0)
            {
                float thrusterExhaustScaleX = 0.5f;
                // RCS plumes are 0.5 wide and 0.5 × percent / 100 long, for example 80% gives 0.4.
                float thrusterExhaustScaleY = 0.5f * (thrustPercent / 100);
                float thrusterExhaustScaleZ = 0.5f;
                Matrix thrusterExhaustScaleMatrix = Matrix.CreateScale(thrusterExhaustScaleX,
                    thrusterExhaustScaleY, thrusterExhaustScaleZ);
                // The thruster's body-space position and axis are rotated by the lander
                // orientation, so each plume stays attached to its nozzle.
                Matrix thrusterExhaustMatrix = thrusterExhaustScaleMatrix * Matrix.CreateConstrainedBillboard(
                    _lander.State.Position + Vector3.Transform(rcsThruster.Position, _lander.State.Orientation),
                    _camera.Position, Vector3.Transform(rcsThruster.AxisDirection, _lander.State.Orientation),
                    _camera.LookDirection,
                    null);
                foreach (ModelMesh modelMesh in _exhaustModel.Meshes)
                {
                    foreach (Effect effect in modelMesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques["EmissiveTechnique"];
                        effect.Parameters["WorldViewProjection"]
                            .SetValue(thrusterExhaustMatrix * _camera.ViewMatrix * _camera.ProjectionMatrix);
                        effect.Parameters["TintColour"].SetValue(Color.White.ToVector3());
                        effect.Parameters["EmissiveTexture"].SetValue(_exhaustTexture);
                    }

                    modelMesh.Draw();
                }
            }
        }

        GraphicsDevice.BlendState = BlendState.Opaque;
    }

    /// <summary>
    /// Draws the screen markers, the optional pitch ladder and the speed, fuel and altitude
    /// readouts as sprites, then restores the 3D device states.
    /// </summary>
    private void DrawHUD()
    {
        _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);
        // The velocity marker is shown before touchdown, and only when the motion points in front
        // of the camera. Projecting camera position plus velocity gives the screen point the
        // lander is moving toward.
        if (!_lander.State.TouchdownTimer.HasValue &&
            Vector3.Dot(_camera.LookDirection, _lander.State.Velocity) > 0)
        {
            Vector3 screenSpaceVelocity = GraphicsDevice.Viewport.Project(_camera.Position + _lander.State.Velocity,
                _camera.ProjectionMatrix, _camera.ViewMatrix, Matrix.Identity);
            _spriteBatch.Draw(_velocityCrosshairTexture,
                new Vector2(screenSpaceVelocity.X, screenSpaceVelocity.Y), null, Color.White, 0,
                new Vector2(16, 16), _pixelScale, SpriteEffects.None, 0);
        }

        // The landing marker needs a target site and a site in front of the camera.
        if (_world.LandingSite != null &&
            Vector3.Dot(_camera.LookDirection, _world.LandingSite.Position - _camera.Position) > 0)
        {
            Vector3 screenSpaceLandingSite = GraphicsDevice.Viewport.Project(_world.LandingSite.Position,
                _camera.ProjectionMatrix, _camera.ViewMatrix, Matrix.Identity);
            _spriteBatch.Draw(_landingMarkerTexture,
                new Vector2(screenSpaceLandingSite.X, screenSpaceLandingSite.Y), null, Color.White, 0,
                new Vector2(16, 16), _pixelScale, SpriteEffects.None, 0);
        }

        // Full mode adds the centre crosshair and a pitch ladder built around the lander's own
        // heading.
        if (_hudMode == HudMode.Full)
        {
            _spriteBatch.Draw(_hudCrosshairTexture,
                new Vector2(GraphicsDevice.Viewport.Bounds.Width / 2f, GraphicsDevice.Viewport.Bounds.Height / 2f),
                null, Color.White, 0,
                new Vector2(16, 16), _pixelScale, SpriteEffects.None, 0);
            // Roll is read from how much the lander's left and up axes tilt out of the horizontal.
            // A level lander has Left.Y = 0 and so roll 0.
            float rollAngle = (float)Math.Atan2(_lander.State.Orientation.Left.Y, _lander.State.Orientation.Up.Y);
            // The ladder is projected through a view aimed along the lander's nose, so it reads
            // relative to the lander rather than to the camera.
            Matrix headingRotationMatrix = Matrix.CreateLookAt(Vector3.Zero, _lander.State.Orientation.Forward,
                _lander.State.Orientation.Up);
            // Heading flattened onto the ground plane. Each rung is this direction raised to its
            // pitch angle.
            Vector3 flatForwardDirection =
                Vector3.Normalize(new Vector3(_lander.State.Orientation.Forward.X, 0,
                    _lander.State.Orientation.Forward.Z));
            // Seventeen rungs from −80 to +80 in steps of 10. The horizon rung is 200 long and the
            // others are 100.
            for (int pitchAngle = -80; pitchAngle <= 80; pitchAngle += 10)
            {
                int lineLength = pitchAngle == 0 ? 200 : 100;
                float pitchAngleRadians = MathHelper.ToRadians(pitchAngle);
                // Unit vector at the rung's pitch above the flattened heading: cos of the pitch
                // scales the horizontal part and sin gives the height.
                Vector3 headingIndicatorDirection = new Vector3(
                    flatForwardDirection.X * (float)Math.Cos(pitchAngleRadians),
                    (float)Math.Sin(pitchAngleRadians),
                    flatForwardDirection.Z * (float)Math.Cos(pitchAngleRadians));
                Vector3 screenSpaceIndicator = GraphicsDevice.Viewport.Project(headingIndicatorDirection,
                    _camera.ProjectionMatrix, headingRotationMatrix, Matrix.Identity);
                // Rotated by −rollAngle so that the rungs bank opposite the lander's roll.
                DrawLine(new Vector2(screenSpaceIndicator.X, screenSpaceIndicator.Y), -rollAngle,
                    (int)(lineLength * _pixelScale), (int)(2 * _pixelScale));
                if (pitchAngle != 0)
                {
                    // Positive labels get an explicit plus sign, for example "+10" and "-20". The
                    // horizon rung has no label.
                    string pitchString = string.Format(CultureInfo.InvariantCulture, "{0}{1}",
                        pitchAngle > 0 ? "+" : string.Empty, pitchAngle);
                    // The label sits half a rung plus 10 units along the rotated rung, for example
                    // 60 × _pixelScale from the centre for a 100-long rung.
                    Vector2 stringPosition = new Vector2(
                        screenSpaceIndicator.X + (float)((lineLength / 2 + 10) * _pixelScale * Math.Cos(rollAngle)),
                        screenSpaceIndicator.Y - (float)((lineLength / 2 + 10) * _pixelScale * Math.Sin(rollAngle)));
                    _spriteBatch.DrawString(_readoutFont, pitchString, stringPosition,
                        _readoutColour,
                        -rollAngle,
                        new Vector2(0, (_readoutFont.MeasureString(pitchString).Y / 2) - 2), _pixelScale,
                        SpriteEffects.None, 0);
                }
            }
        }

        // Ground speed uses only the X and Z velocity. Below 10 it shows one decimal, for example
        // 7.34 gives "7.3 m/s" and 12.6 gives "13 m/s".
        float speed = new Vector2(_lander.State.Velocity.X,
            _lander.State.Velocity.Z).Length();
        string speedString =
            $"{string.Format(CultureInfo.InvariantCulture, speed >= 10 ? "{0:F0}" : "{0:F1}", speed)} m/s";
        // Subtracting the scaled text width right-aligns the readout at a quarter of the screen
        // width.
        _spriteBatch.DrawString(_readoutFont, speedString,
            new Vector2(GraphicsDevice.Viewport.Bounds.Width / 4f - _readoutFont.MeasureString(speedString).X * _pixelScale, 20 * _pixelScale), _readoutColour, 0,
            Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
        // Fuel readouts are hidden in Unlimited mode, matching the fuel use that Update skips.
        if (_flightSetupMenu.Parameters.FuelLevelMode != FuelLevelMode.Unlimited)
        {
            string fuelPercentString = string.Format(CultureInfo.InvariantCulture, "{0}: {1} %",
                Resources.descentAbbreviation, Math.Round(_lander.State.FuelPercent));
            _spriteBatch.DrawString(_readoutFont, fuelPercentString,
                new Vector2(
                    GraphicsDevice.Viewport.Bounds.Width / 4f - _readoutFont.MeasureString(fuelPercentString).X * _pixelScale, 40 * _pixelScale),
                _readoutColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
            string rcsFuelPercentString = string.Format(CultureInfo.InvariantCulture, "{0}: {1} %",
                Resources.reactionControlSystemAbbreviation, Math.Round(_lander.State.RcsFuelPercent));
            _spriteBatch.DrawString(_readoutFont, rcsFuelPercentString,
                new Vector2(
                    GraphicsDevice.Viewport.Bounds.Width / 4f - _readoutFont.MeasureString(rcsFuelPercentString).X * _pixelScale, 60 * _pixelScale),
                _readoutColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
        }

        // Negative radio altitude, for example a leg pressed into the ground, is shown as 0.
        float radioAltitude = _lander.State.RadioAltitude > 0
            ? _lander.State.RadioAltitude
            : 0;
        string radioAltitudeString =
            $"{string.Format(CultureInfo.InvariantCulture, radioAltitude >= 10 ? "{0:F0}" : "{0:F1}", radioAltitude)} m";
        _spriteBatch.DrawString(_readoutFont, radioAltitudeString,
            new Vector2(3 * GraphicsDevice.Viewport.Bounds.Width / 4f, 20 * _pixelScale), _readoutColour, 0,
            Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
        // The sign is printed separately, followed by the magnitude with one decimal below 5, for
        // example −3.27 gives "- 3.3 m/s".
        float verticalSpeed = Math.Abs(_lander.State.Velocity.Y);
        string verticalSpeedString =
            $"{(_lander.State.Velocity.Y >= 0 ? "+" : "-")} {string.Format(CultureInfo.InvariantCulture, verticalSpeed >= 5 ? "{0:F0}" : "{0:F1}", verticalSpeed)} m/s";
        _spriteBatch.DrawString(_readoutFont, verticalSpeedString,
            new Vector2(3 * GraphicsDevice.Viewport.Bounds.Width / 4f, 40 * _pixelScale), _readoutColour, 0,
            Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
        _spriteBatch.End();
        GraphicsDevice.BlendState = BlendState.Opaque;
        GraphicsDevice.DepthStencilState = DepthStencilState.Default;
    }

    /// <summary>
    /// Draws the signal noise and the crash or signal-lost message. PointWrap sampling lets a
    /// screen-sized source rectangle tile the noise texture from the random scroll offset.
    /// </summary>
    private void DrawOverlays()
    {
        _spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointWrap, null, null, null, null);
        if (_cameraSignalStrength < 1)
        {
            _spriteBatch.Draw(_cameraNoiseTexture, Vector2.Zero,
                new Rectangle(_cameraNoiseScrollX, _cameraNoiseScrollY,
                    GraphicsDevice.Viewport.Bounds.Width, GraphicsDevice.Viewport.Bounds.Height),
                Color.White * (1 - _cameraSignalStrength));
        }

        // Replay plays back earlier frames, so neither message is shown there.
        if (_gameState != GameState.Replay)
        {
            // A crash takes precedence over a lost signal when both apply.
            if (_lander.State.Crashed)
            {
                Vector2 stringDimensions =
                    _menuFont.MeasureString(Resources.crashLanding) * _pixelScale;
                _spriteBatch.DrawString(_menuFont, Resources.crashLanding,
                    new Vector2((GraphicsDevice.Viewport.Bounds.Width - stringDimensions.X) / 2,
                        (GraphicsDevice.Viewport.Bounds.Height - stringDimensions.Y) / 2),
                    _menuTextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
            }
            else if (_cameraSignalLossTimer >= 5)
            {
                Vector2 stringDimensions = _menuFont.MeasureString(Resources.signalLost) * _pixelScale;
                _spriteBatch.DrawString(_menuFont, Resources.signalLost,
                    new Vector2((GraphicsDevice.Viewport.Bounds.Width - stringDimensions.X) / 2,
                        (GraphicsDevice.Viewport.Bounds.Height - stringDimensions.Y) / 2),
                    _menuTextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
            }
        }

        _spriteBatch.End();
        GraphicsDevice.BlendState = BlendState.Opaque;
        GraphicsDevice.DepthStencilState = DepthStencilState.Default;
    }

    /// <summary>
    /// Draws the menu for the current state, over the background image shown in the main menu,
    /// loading, pause and unloading states.
    /// </summary>
    private void DrawMenus()
    {
        _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);
        if (_gameState == GameState.MainMenu || _gameState == GameState.Loading ||
            _gameState == GameState.Paused || _gameState == GameState.Unloading)
        {
            // The image is centred with origin (128,128) and scaled to three quarters of the
            // screen height per 256 texels, capped at 2. For example, 1080 high gives 3.16, which
            // is capped to 2, and 600 high gives about 1.76.
            _spriteBatch.Draw(_menuImageTexture,
                new Vector2(GraphicsDevice.Viewport.Bounds.Width / 2f,
                    GraphicsDevice.Viewport.Bounds.Height / 2f), null, Color.White, 0, new Vector2(128, 128),
                Math.Min(0.75f * GraphicsDevice.Viewport.Bounds.Height / 256, 2), SpriteEffects.None, 0);
        }

        switch (_gameState)
        {
            case GameState.MainMenu:
                _mainMenu.Draw(_spriteBatch);
                break;
            case GameState.FlightSetup:
                _flightSetupMenu.Draw(_spriteBatch);
                break;
            case GameState.Settings:
                _settingsMenu.Draw(_spriteBatch);
                break;
            case GameState.Loading:
            case GameState.Unloading:
                _loadingMenu.Draw(_spriteBatch);
                break;
            case GameState.Running:
            case GameState.Replay:
                // The controls overlay shows in both Running and Replay. The replay flag, camera
                // mode and reset-button test let it choose which buttons to show.
                _controlsMenu.Draw(_spriteBatch, _gameState == GameState.Replay, _camera.Mode,
                    ShouldForceHideResetCameraButton());
                break;
            case GameState.Paused:
                _pauseMenu.Draw(_spriteBatch);
                break;
        }

        _spriteBatch.End();
        GraphicsDevice.BlendState = BlendState.Opaque;
        GraphicsDevice.DepthStencilState = DepthStencilState.Default;
    }

    /// <summary>
    /// Keeps the looping groups playing at volumes driven by the flight state, advances trigger
    /// timers in live flight, and stops every playing instance while paused. Other states leave
    /// sounds alone.
    /// </summary>
    private void UpdateInGameSoundEffects()
    {
        foreach (InGameSoundEffectGroup inGameSoundEffectGroup in _allInGameSoundEffectGroups)
        {
            if (_gameState == GameState.Running || _gameState == GameState.Replay)
            {
                switch (inGameSoundEffectGroup.ID)
                {
                    case InGameSoundEffectGroupID.Breathing:
                        // If the first instance has stopped, the group is triggered again, so the
                        // three loops keep running and are muted through volume instead.
                        if (inGameSoundEffectGroup.SoundEffectInstances.First().State != SoundState.Playing)
                        {
                            inGameSoundEffectGroup.RequestTrigger();
                        }

                        // Breathing is full volume only when the simulation is advancing and the
                        // camera is in EVA, and silent otherwise.
                        inGameSoundEffectGroup.SetVolume(!(_simTimeDelta == 0 ||
                                                           _camera.Mode != CameraMode.Eva)
                            ? 1
                            : 0);
                        break;
                    case InGameSoundEffectGroupID.Engine:
                        if (inGameSoundEffectGroup.SoundEffectInstances.First().State != SoundState.Playing)
                        {
                            inGameSoundEffectGroup.RequestTrigger();
                        }

                        float enginePercent = _lander.State.EngineThrustPercent / 100f;
                        inGameSoundEffectGroup.SetVolume(
                            _simTimeDelta != 0 && _camera.Mode == CameraMode.Onboard
                                ? enginePercent
                                : 0);
                        // Pitch runs from −0.35 at 0% thrust through 0 at 50% to +0.35 at 100%.
                        inGameSoundEffectGroup.SetPitch(0.35f * ((2 * enginePercent) - 1));
                        break;
                    case InGameSoundEffectGroupID.Rcs:
                        if (inGameSoundEffectGroup.SoundEffectInstances.First().State != SoundState.Playing)
                        {
                            inGameSoundEffectGroup.RequestTrigger();
                        }

                        // Volume follows the largest absolute RCS axis, for example axes (−40, 70,
                        // 0) give 0.7, in the onboard camera only.
                        float rcsPercent = _lander.State.RcsThrustPercents.Max(Math.Abs) / 100f;
                        inGameSoundEffectGroup.SetVolume(
                            _simTimeDelta != 0 && _camera.Mode == CameraMode.Onboard
                                ? rcsPercent
                                : 0);
                        break;
                }

                switch (_gameState)
                {
                    case GameState.Running:
                        // Only groups that have a trigger time accumulate simulated seconds.
                        // Update uses a missing value for Crash and Contact as not yet fired this
                        // flight.
                        if (inGameSoundEffectGroup.TimeSinceLastTrigger.HasValue)
                        {
                            inGameSoundEffectGroup.TimeSinceLastTrigger += _simTimeDelta;
                        }

                        break;
                }
            }
            else if (_gameState == GameState.Paused)
            {
                foreach (SoundEffectInstance soundEffectInstance in inGameSoundEffectGroup
                             .SoundEffectInstances)
                {
                    if (soundEffectInstance.State != SoundState.Stopped)
                    {
                        soundEffectInstance.Stop();
                    }
                }
            }
        }
    }

    /// <summary>
    /// True as soon as any instance of any voice group is playing.
    /// </summary>
    private bool IsVoiceSoundPlaying()
    {
        foreach (InGameSoundEffectGroup soundEffectGroup in _voiceInGameSoundEffectGroups)
        {
            foreach (SoundEffectInstance soundEffectInstance in soundEffectGroup.SoundEffectInstances)
            {
                if (soundEffectInstance.State == SoundState.Playing)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Triggers the group with this ID. A voice request made while another voice line plays is
    /// dropped, not queued. Non-voice groups are triggered unconditionally.
    /// </summary>
    private void RequestInGameSoundEffectGroup(InGameSoundEffectGroupID id)
    {
        bool suppressTrigger = false;
        if (_voiceInGameSoundEffectGroups.Any(g => g.ID == id) && IsVoiceSoundPlaying())
        {
            suppressTrigger = true;
        }

        if (!suppressTrigger)
        {
            _allInGameSoundEffectGroups.First(g => g.ID == id).RequestTrigger();
        }
    }

    /// <summary>
    /// Places the light camera 5.5 units back along the light from the lander, looking along the
    /// light. The 11 by 11 orthographic box with far plane 11 therefore surrounds the lander at its
    /// centre.
    /// </summary>
    private void UpdateLightViewMatrix()
    {
        Vector3 lightLookAtPoint = _lander.State.Position - 5.5f * _world.Light.Direction;
        _lightViewMatrix = Matrix.CreateLookAt(lightLookAtPoint,
            lightLookAtPoint + _world.Light.Direction,
            Vector3.UnitY);
    }

    /// <summary>
    /// Scores the landing. Leg force, attitude or target distance, vertical speed and lateral speed
    /// each have a 250,000 end, fuel adds up to 100,000, and Easy controls multiply the total by
    /// 0.9.
    /// </summary>
    private int CalculateScore()
    {
        // The factor is 0 at a 0.5 peak leg force, giving the 250,000 end, and 1 at 15, giving the
        // 0 end.
        float legForceScore =
            Globals.LinearInterpolate(250000, 0, (_scoreParameters.MaxLegForce - 0.5f) / (15 - 0.5f));
        // Without a target the factor is 0 when the up axis has 0.95 dot with world up and 1 when
        // upright. With a target it is the horizontal distance over the site radius, so the centre
        // maps to 250,000 and the rim to 0.
        float uprightOrTargetScore = _world.LandingSite == null
            ? Globals.LinearInterpolate(0, 250000,
                (Vector3.Dot(_lander.State.Orientation.Up, Vector3.UnitY) - 0.95f) / (1 - 0.95f))
            : Globals.LinearInterpolate(250000, 0,
                new Vector2(_lander.State.Position.X - _world.LandingSite.Position.X,
                    _lander.State.Position.Z - _world.LandingSite.Position.Z).Length() /
                _world.LandingSite.Radius);
        // The factor runs from 0 at 0.1 peak normal speed to 1 at 5. Lateral speed runs from 0 at
        // 0 to 1 at 5.
        float verticalSpeedScore =
            Globals.LinearInterpolate(250000, 0, (_scoreParameters.MaxVerticalSpeed - 0.1f) / (5 - 0.1f));
        float lateralSpeedScore =
            Globals.LinearInterpolate(250000, 0, _scoreParameters.MaxLateralSpeed / 5);
        // The fuel base is 0 for Unlimited, 50,000 for Medium and 100,000 otherwise, times the
        // mean of both tanks. For example, 40% and 60% in the 100,000 mode give 50,000.
        float fuelScore = (_flightSetupMenu.Parameters.FuelLevelMode == FuelLevelMode.Unlimited
            ? 0
            : _flightSetupMenu.Parameters.FuelLevelMode == FuelLevelMode.Medium
                ? 50000
                : 100000) * (_lander.State.FuelPercent + _lander.State.RcsFuelPercent) / 200;
        // Easy controls cost 10% of the total.
        return (int)(((_flightSetupMenu.Parameters.ControlsMode == ControlsMode.Easy ? 0.9f : 1) *
                      (legForceScore + uprightOrTargetScore + verticalSpeedScore + lateralSpeedScore + fuelScore)));
    }

    /// <summary>
    /// Hides the reset button when the current camera is already at its reset value. Fixed external
    /// and free flight are never forced hidden.
    /// </summary>
    private bool ShouldForceHideResetCameraButton()
    {
        return
            (_camera.Mode == CameraMode.Onboard && _camera.OnboardAltitudeAngle == 0) ||
            (_camera.Mode == CameraMode.Spot && _camera.SpotDistance == 20) ||
            (_camera.Mode == CameraMode.Eva && _camera.EvaAltitudeAngle == 0);
    }

    /// <summary>
    /// Sends a touch-down to the active menu. Loading and unloading ignore input.
    /// </summary>
    private void ProcessPress(int interactionIdentifier, Vector2 inputPosition)
    {
        switch (_gameState)
        {
            case GameState.MainMenu:
                _mainMenu.RegisterPress(interactionIdentifier, inputPosition);
                break;
            case GameState.FlightSetup:
                _flightSetupMenu.RegisterPress(interactionIdentifier, inputPosition);
                break;
            case GameState.Settings:
                _settingsMenu.RegisterPress(interactionIdentifier, inputPosition);
                break;
            case GameState.Running:
            case GameState.Replay:
                _controlsMenu.RegisterPress(interactionIdentifier, inputPosition, _gameState == GameState.Replay,
                    _camera.Mode, ShouldForceHideResetCameraButton());
                break;
            case GameState.Paused:
                _pauseMenu.RegisterPress(interactionIdentifier, inputPosition);
                break;
        }
    }

    /// <summary>
    /// Sends a touch-up to the active menu and acts on its response. This is where every state
    /// change driven by touch happens.
    /// </summary>
    private void ProcessRelease(int interactionIdentifier, Vector2 inputPosition)
    {
        switch (_gameState)
        {
            case GameState.MainMenu:
                MainMenuResponse? mainMenuResponse =
                    _mainMenu.RegisterRelease(interactionIdentifier, inputPosition);
                switch (mainMenuResponse)
                {
                    case MainMenuResponse.Fly:
                        _gameState = GameState.FlightSetup;
                        break;
                    case MainMenuResponse.Settings:
                        _gameState = GameState.Settings;
                        break;
                    case MainMenuResponse.Help:
                        HelpRequestedEvent.Invoke(this, new EventArgs());
                        break;
                }

                break;
            case GameState.FlightSetup:
                FlightSetupMenuResponse? flightSetupMenuResponse =
                    _flightSetupMenu.RegisterRelease(interactionIdentifier, inputPosition);
                switch (flightSetupMenuResponse)
                {
                    case FlightSetupMenuResponse.Back:
                        _gameState = GameState.MainMenu;
                        break;
                    // Resets the loading spinner, drops the target frame rate to one update per
                    // 150 ms and starts LoadGame on a worker thread. Update moves to Running once
                    // that thread has ended.
                    case FlightSetupMenuResponse.BeginFlight:
                        _loadingMenu.RotationTicks = 0;
                        _gameState = GameState.Loading;
                        TargetElapsedTime = TimeSpan.FromMilliseconds(150d);
                        _loadingThread = new Thread(LoadGame);
                        _loadingThread.Start();
                        break;
                }

                break;
            case GameState.Settings:
                SettingsMenuResponse? settingsMenuResponse =
                    _settingsMenu.RegisterRelease(interactionIdentifier, inputPosition);
                switch (settingsMenuResponse)
                {
                    case SettingsMenuResponse.Back:
                        _gameState = GameState.MainMenu;
                        break;
                    case SettingsMenuResponse.SettingChanged:
                        SettingChangedEvent.Invoke(this,
                            new SettingChangedEventArgs(_settingsMenu.Parameters));
                        break;
                }

                break;
            case GameState.Running:
            case GameState.Replay:
                ControlsMenuResponse? controlsMenuResponse = _controlsMenu.RegisterRelease(interactionIdentifier,
                    inputPosition, _gameState == GameState.Replay, _camera.Mode,
                    ShouldForceHideResetCameraButton());
                switch (controlsMenuResponse)
                {
                    case ControlsMenuResponse.Pause:
                        _gameState = GameState.Paused;
                        break;
                    // Cycles Full, Minimal, Off, then back to Full.
                    case ControlsMenuResponse.ToggleHudMode:
                        switch (_hudMode)
                        {
                            case HudMode.Full:
                                _hudMode = HudMode.Minimal;
                                break;
                            case HudMode.Minimal:
                                _hudMode = HudMode.Off;
                                break;
                            case HudMode.Off:
                                _hudMode = HudMode.Full;
                                break;
                        }

                        break;
                    case ControlsMenuResponse.ChangeCamera:
                        // EVA is offered only in live flight and only after a successful landing
                        // has set the EVA reference point. Free flight is offered only in replay.
                        bool isReplay = _gameState == GameState.Replay;
                        bool allowEva = _gameState == GameState.Running
                                        && _camera.EvaReferencePointPosition != null;
                        // The order is Onboard, Spot, Fixed external, then Free flight in replay,
                        // EVA when allowed or else Onboard. Free flight leads to EVA when allowed,
                        // otherwise Onboard.
                        switch (_camera.Mode)
                        {
                            case CameraMode.Onboard:
                                _camera.Mode = CameraMode.Spot;
                                break;
                            case CameraMode.Spot:
                                _camera.Mode = CameraMode.FixedExternal;
                                break;
                            case CameraMode.FixedExternal:
                                _camera.Mode = isReplay
                                    ? CameraMode.FreeFlight
                                    : allowEva
                                        ? CameraMode.Eva
                                        : CameraMode.Onboard;
                                break;
                            case CameraMode.FreeFlight:
                                _camera.Mode = allowEva ? CameraMode.Eva : CameraMode.Onboard;
                                break;
                            case CameraMode.Eva:
                                _camera.Mode = CameraMode.Onboard;
                                break;
                        }

                        // Any camera change resets the HUD: Full onboard and Minimal elsewhere.
                        _hudMode = _camera.Mode == CameraMode.Onboard ? HudMode.Full : HudMode.Minimal;
                        break;
                    case ControlsMenuResponse.ResetCamera:
                        switch (_camera.Mode)
                        {
                            case CameraMode.Onboard:
                                _camera.OnboardAltitudeAngle = 0;
                                break;
                            case CameraMode.Spot:
                                _camera.SpotDistance = 20;
                                break;
                            case CameraMode.FreeFlight:
                                // In free flight the reset button toggles tracking of the lander
                                // instead of resetting a value.
                                _camera.FreeFlightTrackSpacecraft = !_camera.FreeFlightTrackSpacecraft;
                                break;
                            case CameraMode.Eva:
                                _camera.EvaAltitudeAngle = 0;
                                break;
                        }

                        break;
                    // Both replay jumps restart at frame 0, so the next Update restores the full
                    // state stored in the chosen keyframe. The index stays inside the keyframe
                    // list.
                    case ControlsMenuResponse.ReplayBack:
                        _activeReplayFrame = 0;
                        if (_activeReplayKeyframe > 0)
                        {
                            _activeReplayKeyframe--;
                        }

                        break;
                    case ControlsMenuResponse.ReplayForward:
                        _activeReplayFrame = 0;
                        if (_activeReplayKeyframe < _activeReplayData.Keyframes.Count - 1)
                        {
                            _activeReplayKeyframe++;
                        }

                        break;
                }

                break;
            case GameState.Paused:
                PauseMenuResponse? pauseMenuResponse =
                    _pauseMenu.RegisterRelease(interactionIdentifier, inputPosition);
                switch (pauseMenuResponse)
                {
                    case PauseMenuResponse.Resume:
                        // Puts back the live state saved on entering replay, including the thrust
                        // settings from its first frame, so replay playback never leaks into the
                        // flight.
                        if (_resumeStateKeyframe != null)
                        {
                            _lander.State.Position = _resumeStateKeyframe.Position;
                            _lander.State.Velocity = _resumeStateKeyframe.Velocity;
                            _lander.State.Orientation = _resumeStateKeyframe.Orientation;
                            _lander.State.AngularVelocity = _resumeStateKeyframe.AngularVelocity;
                            _lander.State.FuelPercent = _resumeStateKeyframe.FuelPercent;
                            _lander.State.RcsFuelPercent = _resumeStateKeyframe.RcsFuelPercent;
                            _lander.State.RadioAltitude = _resumeStateKeyframe.RadioAltitude;
                            _lander.State.TouchdownTimer = _resumeStateKeyframe.TouchdownTimer;
                            _lander.State.Crashed = _resumeStateKeyframe.Crashed;
                            _lander.State.EngineThrustPercent = _resumeStateKeyframe.Frames[0].EngineThrustPercent;
                            _lander.State.RcsThrustPercents = _resumeStateKeyframe.Frames[0].RcsThrustPercents;
                            _resumeStateKeyframe = null;
                        }

                        // Free flight exists only in replay, so resuming falls back to the spot
                        // camera.
                        if (_camera.Mode == CameraMode.FreeFlight)
                        {
                            _camera.Mode = CameraMode.Spot;
                        }

                        _gameState = GameState.Running;
                        break;
                    case PauseMenuResponse.Replay:
                        // The state is saved only on the first replay since the last resume, so
                        // replaying twice from pause still returns to the real flight state.
                        if (_resumeStateKeyframe == null)
                        {
                            _resumeStateKeyframe = new Keyframe(0, _lander.State);
                        }

                        // Replay always starts from the first keyframe.
                        _activeReplayKeyframe = 0;
                        _activeReplayFrame = 0;
                        // EVA is not reachable in replay, so the camera falls back to spot.
                        if (_camera.Mode == CameraMode.Eva)
                        {
                            _camera.Mode = CameraMode.Spot;
                        }

                        _gameState = GameState.Replay;
                        break;
                    case PauseMenuResponse.Exit:
                        // Mirrors BeginFlight: spinner reset, slowed frame rate, and UnloadGame on
                        // a worker thread, followed by a return to the main menu.
                        _loadingMenu.RotationTicks = 0;
                        _gameState = GameState.Unloading;
                        TargetElapsedTime = TimeSpan.FromMilliseconds(150d);
                        _loadingThread = new Thread(UnloadGame);
                        _loadingThread.Start();
                        break;
                }

                break;
        }
    }

    /// <summary>
    /// A drag goes to the controls first. If they don't take it, it turns the camera. The deltas
    /// are scaled by touch sensitivity and divided by _pixelScale, so 100 pixels at 0.0025 with
    /// scale 2 turns the camera 0.125.
    /// </summary>
    private void ProcessDrag(int interactionIdentifier, Vector2 inputPosition, Vector2 previousInputPosition)
    {
        switch (_gameState)
        {
            case GameState.FlightSetup:
                _flightSetupMenu.RegisterDrag(interactionIdentifier, inputPosition);
                break;
            case GameState.Running:
            case GameState.Replay:
                if (!_controlsMenu.RegisterDrag(interactionIdentifier, inputPosition, _gameState == GameState.Replay,
                        _camera.Mode))
                {
                    float xDelta = (inputPosition.X - previousInputPosition.X) *
                                   _camera.TouchSensitivity / _pixelScale;
                    float yDelta = (inputPosition.Y - previousInputPosition.Y) *
                                   _camera.TouchSensitivity /
                                   _pixelScale;
                    // Onboard uses only vertical drag, and Spot and EVA use both axes with
                    // opposite sign conventions. Fixed external and free flight don't respond to
                    // plain drags here.
                    switch (_camera.Mode)
                    {
                        case CameraMode.Onboard:
                            _camera.OnboardAltitudeAngle -= yDelta;
                            break;
                        case CameraMode.Spot:
                            _camera.SpotAzimuthAngle -= xDelta;
                            _camera.SpotAltitudeAngle += yDelta;
                            break;
                        case CameraMode.Eva:
                            _camera.EvaAzimuthAngle += xDelta;
                            _camera.EvaAltitudeAngle -= yDelta;
                            break;
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Polls the touch panel once per Update and sends each touch by phase. A move is handled only
    /// when a previous location exists, because the drag needs its delta.
    /// </summary>
    private void ProcessInput()
    {
        TouchCollection touchCollection = TouchPanel.GetState();
        foreach (TouchLocation touchLocation in touchCollection)
        {
            switch (touchLocation.State)
            {
                case TouchLocationState.Pressed:
                    ProcessPress(touchLocation.Id, touchLocation.Position);
                    break;
                case TouchLocationState.Released:
                    ProcessRelease(touchLocation.Id, touchLocation.Position);
                    break;
                case TouchLocationState.Moved:
                    if (touchLocation.TryGetPreviousLocation(out TouchLocation previousTouchLocation))
                    {
                        ProcessDrag(touchLocation.Id, touchLocation.Position, previousTouchLocation.Position);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Scatters rocks around the landing site. landingSiteRandom is shared with LoadGame, so the
    /// order of every draw here fixes the layout for a given world seed.
    /// </summary>
    private List<SceneryObject> GetLandingSiteSceneryObjects(Random landingSiteRandom,
        Vector2 landingSiteLateralPosition, float landingSiteRadius)
    {
        List<SceneryObject> landingSiteSceneryObjects = [];
        // The loop condition draws a fresh bound from 20 to 49 on every check, so each test uses a
        // new value from the shared sequence.
        for (int rockIndex = 0; rockIndex < landingSiteRandom.Next(20, 50); rockIndex++)
        {
            // Distance is a whole number from 20 up to the radius minus 50, for example 20 to 149
            // for a radius of 200.
            float rockDistance = landingSiteRandom.Next(20, (int)Math.Round(landingSiteRadius - 50));
            float rockDirection = (float)(Math.PI * 2) * landingSiteRandom.NextSingle();
            Vector2 rockLateralPosition =
                landingSiteLateralPosition + (rockDistance *
                                              new Vector2((float)Math.Sin(rockDirection),
                                                  (float)Math.Cos(rockDirection)));
            // A rock is kept only where the ground normal is within 10° of vertical. A rejected
            // spot still uses up its two random draws.
            if (Vector3.Dot(
                    _moonHeightProvider.GetNormalFromFiniteOffset(rockLateralPosition.X,
                        rockLateralPosition.Y),
                    Vector3.UnitY) > Math.Cos(MathHelper.ToRadians(10)))
            {
                Vector3 rockPosition = new Vector3(rockLateralPosition.X,
                    _world.GetGridHeight(new Vector3(rockLateralPosition.X, 0, rockLateralPosition.Y)),
                    rockLateralPosition.Y);
                float rockOrientation = (float)(Math.PI * 2) * landingSiteRandom.NextSingle();
                // Rocks get a random facing and a scale from 0.3 to 1.0.
                float rockScale = 0.3f + 0.7f * landingSiteRandom.NextSingle();
                landingSiteSceneryObjects.Add(new SceneryObject(_rock1Model, _rockTexture, rockPosition,
                    rockOrientation, rockScale));
            }
        }

        return landingSiteSceneryObjects;
    }

    /// <summary>
    /// Builds a new flight on the worker thread: terrain, light, world, optional landing site and
    /// rocks, the lander's start state, the camera, sounds, and a reset of every per-flight field.
    /// The world seed makes the terrain and site repeatable.
    /// </summary>
    private void LoadGame()
    {
        // Terrain chunk resolution is 32, 48 or 64 vertices per edge. It is static, so it has to
        // be set and the shared index data built before the World creates its chunks.
        TerrainChunk.VerticesPerEdge =
            _settingsMenu.Parameters.TerrainResolution == TerrainResolutionSettingsValue.Low
                ? 32
                : _settingsMenu.Parameters.TerrainResolution == TerrainResolutionSettingsValue.Medium
                    ? 48
                    : 64;
        TerrainChunk.CalculateIndexData(GraphicsDevice);
        // The three noise layers use seeds WorldSeed, WorldSeed + 1 and WorldSeed + 2, so they
        // differ from each other but repeat for the same seed.
        NoiseProvider mainNoiseProvider = new NoiseProvider(
            _flightSetupMenu.Parameters.WorldSeed, 4, 0.2f, 200);
        NoiseProvider modulationNoiseProvider = new NoiseProvider(
            _flightSetupMenu.Parameters.WorldSeed + 1, 2, 0.2f, 600);
        NoiseProvider craterNoiseProvider = new NoiseProvider(
            _flightSetupMenu.Parameters.WorldSeed + 2, 2, 0.2f, 200);
        _moonHeightProvider = new MoonHeightProvider(
            mainNoiseProvider, modulationNoiseProvider, craterNoiseProvider);
        Random random = new Random(_flightSetupMenu.Parameters.WorldSeed);
        // The site centre lies in a square from −500 to 500 on each axis and the radius runs from
        // 200 to 500. These draws happen even without a target, which keeps the later random
        // sequence the same.
        float landingSiteLateralPositionX = 500 * (2 * random.NextSingle() - 1);
        float landingSiteLateralPositionY = 500 * (2 * random.NextSingle() - 1);
        float landingSiteRadius = 200 + random.NextSingle() * 300;
        if (_flightSetupMenu.Parameters.TargetEnabled)
        {
            _moonHeightProvider.SetLandingSiteData(
                new Vector2(landingSiteLateralPositionX, landingSiteLateralPositionY),
                landingSiteRadius);
        }

        // The horizontal part has length 1 and the vertical part is −tan 20°, so after normalising
        // the light comes down at 20° below the horizon from the chosen sun azimuth.
        DirectionLight directionLight = new DirectionLight(
            Vector3.Normalize(new Vector3(
                -(float)Math.Sin(_flightSetupMenu.Parameters.SunAzimuthAngle),
                -(float)Math.Tan(MathHelper.ToRadians(20)),
                -(float)Math.Cos(_flightSetupMenu.Parameters.SunAzimuthAngle))), 1f, 0.1f,
            4);
        // The World gets its own Random with the same seed, separate from the one used for the
        // site and rocks.
        _world = new World(GraphicsDevice, _moonHeightProvider, 5000,
            new Random(_flightSetupMenu.Parameters.WorldSeed), directionLight);
        if (_flightSetupMenu.Parameters.TargetEnabled)
        {
            _world.LandingSite = new LandingSite(
                _moonHeightProvider.LandingSitePosition ?? throw new ArgumentNullException(), landingSiteRadius);
            _world.SceneryObjects = GetLandingSiteSceneryObjects(random,
                new Vector2(landingSiteLateralPositionX, landingSiteLateralPositionY), landingSiteRadius);
        }

        // Initial pitch rises from 0° at speed 20 to 50° at 100, for example speed 60 gives a
        // factor of 0.5.
        float landerPitchAngle = MathHelper.ToRadians(Globals.LinearInterpolate(0, 50,
            (_flightSetupMenu.Parameters.LanderSpeed - 20f) / (100f - 20f)));
        // The lander starts 3500 units from the world origin along the chosen azimuth, and its
        // velocity points straight back toward the origin at the chosen speed.
        _lander.State.Position = new Vector3((float)(3500 *
                                                     Math.Sin(_flightSetupMenu.Parameters.LanderAzimuthAngle)),
            _flightSetupMenu.Parameters.LanderHeight,
            (float)(3500 * Math.Cos(_flightSetupMenu.Parameters.LanderAzimuthAngle)));
        _lander.State.Velocity = _flightSetupMenu.Parameters.LanderSpeed * new Vector3(
            (float)-Math.Sin(_flightSetupMenu.Parameters.LanderAzimuthAngle), 0,
            (float)-Math.Cos(_flightSetupMenu.Parameters.LanderAzimuthAngle));
        _lander.State.Orientation = Matrix.CreateFromYawPitchRoll(_flightSetupMenu.Parameters.LanderAzimuthAngle,
            landerPitchAngle, 0);
        _lander.State.AngularVelocity = Vector3.Zero;
        // Engine at 50%, one RCS value per axis at zero, both tanks full and no contact or crash.
        _lander.State.EngineThrustPercent = 50;
        _lander.State.RcsThrustPercents = new sbyte[(int)RCSThrusterAxis.NumberOfAxis];
        _lander.State.FuelPercent = 100;
        _lander.State.RcsFuelPercent = 100;
        _lander.State.RadioAltitude = 0;
        _lander.State.TouchdownTimer = null;
        _lander.State.Crashed = false;
        _camera.Mode = CameraMode.Onboard;
        // Touch sensitivity becomes 0.001, 0.0025 or 0.005.
        _camera.TouchSensitivity = _settingsMenu.Parameters.TouchSensitivity == TouchSensitivitySettingsValue.Low
            ? 0.001f
            : _settingsMenu.Parameters.TouchSensitivity == TouchSensitivitySettingsValue.Medium
                ? 0.0025f
                : 0.005f;
        _camera.SpotDistance = 20;
        _camera.SpotAzimuthAngle = _flightSetupMenu.Parameters.LanderAzimuthAngle;
        _camera.SpotAltitudeAngle = 0;
        _camera.OnboardAltitudeAngle = 0;
        // With a target, the free-flight camera starts 40 units out from the site at a random
        // bearing and 10 units up. Without one, it starts 200 above the ground at the origin.
        if (_world.LandingSite != null)
        {
            float groundPointOrientation = (float)(Math.PI * 2) * random.NextSingle();
            _camera.FreeFlightReferencePointPosition = _world.LandingSite.Position + new Vector3(
                (float)(40 * Math.Sin(groundPointOrientation)), 10,
                (float)(40 * Math.Cos(groundPointOrientation)));
        }
        else
        {
            _camera.FreeFlightReferencePointPosition =
                new Vector3(0, _world.GetGridHeight(Vector3.Zero) + 200, 0);
        }

        _camera.FreeFlightAltitudeAngle = 0;
        _camera.FreeFlightAzimuthAngle = 0;
        _camera.FreeFlightFieldOfView = 60;
        _camera.FreeFlightTrackSpacecraft = true;
        // No EVA point until a successful landing sets one in Update, and until then the EVA
        // camera mode can't be chosen.
        _camera.EvaReferencePointPosition = null;
        _camera.EvaReferencePointVelocity = Vector3.Zero;
        _camera.EvaAzimuthAngle = 0;
        _camera.EvaAltitudeAngle = 0;
        // Updating the camera and light once here gives the first rendered frame valid matrices.
        _camera.Update(_lander.State.Position, _lander.State.Orientation);
        UpdateLightViewMatrix();
        foreach (InGameSoundEffectGroup inGameSoundEffectGroup in _allInGameSoundEffectGroups)
        {
            inGameSoundEffectGroup.Initialise();
        }

        foreach (InGameSoundEffectGroup soundEffectGroup in _voiceInGameSoundEffectGroups)
        {
            // Voice volume is 0, 0.1 or 0.25 depending on the setting. The looping groups get
            // their volumes every frame instead.
            soundEffectGroup.SetVolume(_settingsMenu.Parameters.VoiceVolume == VoiceVolumeSettingsValue.Off
                ? 0
                : _settingsMenu.Parameters.VoiceVolume == VoiceVolumeSettingsValue.Low
                    ? 0.1f
                    : 0.25f);
        }

        // Sounds the descent callout at once. No other voice line can be playing yet, so it is not
        // suppressed.
        RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceCommenceDescent);
        // Seeding the previous values from the start state keeps the first simulated frame from
        // seeing false threshold crossings.
        _landerPreviousFuelPercent = _lander.State.FuelPercent;
        _landerPreviousRadioAltitude = _lander.State.RadioAltitude;
        _dustBlastRotationVector = Vector3.UnitX;
        _cameraNoiseScrollX = 0;
        _cameraNoiseScrollY = 0;
        _cameraSignalStrength = 1;
        _cameraSignalLossTimer = 0;
        _scoreParameters = new ScoreParameters();
        _scoreTimer = 0;
        _registeredSuccessfulLanding = false;
        _hudMode = HudMode.Full;
        // The recording starts with one keyframe holding the initial state.
        _activeReplayData = new ReplayData(new Keyframe(0, _lander.State));
        _activeReplayKeyframe = 0;
        _activeReplayFrame = 0;
        _resumeStateKeyframe = null;
        // Star scale Zero and One both give 1, and anything past Three gives 4.
        _starScaleFactor =
            _settingsMenu.Parameters.StarScale == StarScaleSettingsValue.Zero ||
            _settingsMenu.Parameters.StarScale == StarScaleSettingsValue.One
                ? 1
                : _settingsMenu.Parameters.StarScale == StarScaleSettingsValue.Two
                    ? 2
                    : _settingsMenu.Parameters.StarScale == StarScaleSettingsValue.Three
                        ? 3
                        : 4;
        // Clears the score from the previous flight so the controls overlay shows none.
        _controlsMenu.Score = null;
    }

    /// <summary>
    /// Frees the flight's world, sound groups, recording and the shared terrain index buffer.
    /// LoadGame rebuilds the index buffer through CalculateIndexData before the next flight.
    /// </summary>
    private void UnloadGame()
    {
        _world.Dispose();
        foreach (InGameSoundEffectGroup soundEffectGroup in _allInGameSoundEffectGroups)
        {
            soundEffectGroup.Dispose();
        }

        _activeReplayData = null;
        TerrainChunk.IndexBuffer.Dispose();
    }

    protected override void Initialize()
    {
        // Saved before anything changes the frame rate, so it can be restored after loading and
        // unloading.
        _defaultTargetElapsedTime = TargetElapsedTime;
        // Builds the lander's fixed geometry: 16 RCS thrusters, 4 landing legs and 5 crash points,
        // all in body space. Leg order has to match the leg meshes 1 to 4 of the lander model.
        _lander = new Spacecraft
        {
            RCSThrusters =
            [
                new RCSThruster(new Vector3(1.25f, 2.19334f, 1.68055f), Vector3.UnitZ,
                    [RCSThrusterUsage.LeftYaw]),
                new RCSThruster(new Vector3(1.68055f, 2.19334f, 1.25f), Vector3.UnitX,
                    [RCSThrusterUsage.RightYaw]),
                new RCSThruster(new Vector3(1.34667f, 2.62389f, 1.34667f), Vector3.UnitY,
                    [
                        RCSThrusterUsage.BackwardPitch, RCSThrusterUsage.RightRoll
                    ]),
                new RCSThruster(new Vector3(1.34667f, 1.76279f, 1.34667f), -Vector3.UnitY,
                    [
                        RCSThrusterUsage.ForwardPitch, RCSThrusterUsage.LeftRoll
                    ]),
                new RCSThruster(new Vector3(-1.25f, 2.19334f, 1.68055f), Vector3.UnitZ,
                    [RCSThrusterUsage.RightYaw]),
                new RCSThruster(new Vector3(-1.68055f, 2.19334f, 1.25f), -Vector3.UnitX,
                    [RCSThrusterUsage.LeftYaw]),
                new RCSThruster(new Vector3(-1.34667f, 2.62389f, 1.34667f), Vector3.UnitY,
                    [
                        RCSThrusterUsage.BackwardPitch, RCSThrusterUsage.LeftRoll
                    ]),
                new RCSThruster(new Vector3(-1.34667f, 1.76279f, 1.34667f), -Vector3.UnitY,
                    [
                        RCSThrusterUsage.ForwardPitch, RCSThrusterUsage.RightRoll
                    ]),
                new RCSThruster(new Vector3(-1.25f, 2.19334f, -1.68055f), -Vector3.UnitZ,
                    [RCSThrusterUsage.LeftYaw]),
                new RCSThruster(new Vector3(-1.68055f, 2.19334f, -1.25f), -Vector3.UnitX,
                    [RCSThrusterUsage.RightYaw]),
                new RCSThruster(new Vector3(-1.34667f, 2.62389f, -1.34667f), Vector3.UnitY,
                    [
                        RCSThrusterUsage.ForwardPitch, RCSThrusterUsage.LeftRoll
                    ]),
                new RCSThruster(new Vector3(-1.34667f, 1.76279f, -1.34667f), -Vector3.UnitY,
                    [
                        RCSThrusterUsage.BackwardPitch, RCSThrusterUsage.RightRoll
                    ]),
                new RCSThruster(new Vector3(1.25f, 2.19334f, -1.68055f), -Vector3.UnitZ,
                    [RCSThrusterUsage.RightYaw]),
                new RCSThruster(new Vector3(1.68055f, 2.19334f, -1.25f), Vector3.UnitX,
                    [RCSThrusterUsage.LeftYaw]),
                new RCSThruster(new Vector3(1.34667f, 2.62389f, -1.34667f), Vector3.UnitY,
                    [
                        RCSThrusterUsage.ForwardPitch, RCSThrusterUsage.RightRoll
                    ]),
                new RCSThruster(new Vector3(1.34667f, 1.76279f, -1.34667f), -Vector3.UnitY,
                    [
                        RCSThrusterUsage.BackwardPitch, RCSThrusterUsage.LeftRoll
                    ])
            ],
            LandingLegs =
            [
                new LandingLeg(new Vector3(2.52448f, -2.52349f, 2.52448f),
                    new Vector3(-0.35214f, 0.867176f, -0.35214f)),
                new LandingLeg(new Vector3(-2.52448f, -2.52349f, 2.52448f),
                    new Vector3(0.35214f, 0.867176f, -0.35214f)),
                new LandingLeg(new Vector3(2.52448f, -2.52349f, -2.52448f),
                    new Vector3(-0.35214f, 0.867176f, 0.35214f)),
                new LandingLeg(new Vector3(-2.52448f, -2.52349f, -2.52448f),
                    new Vector3(0.35214f, 0.867176f, 0.35214f))
            ],
            CrashContactPoints =
            [
                new Vector3(1.2f, 3.5f, 1.2f),
                new Vector3(1.2f, 3.5f, -1.2f),
                new Vector3(-1.2f, 3.5f, 1.2f),
                new Vector3(-1.2f, 3.5f, -1.2f),
                new Vector3(0, -1.1f, 0)
            ]
        };
        // The onboard eye sits 2.95 above the lander origin. The fixed external view is offset 8
        // up and 15 back.
        _camera = new Camera
        {
            AspectRatio = GraphicsDevice.Viewport.AspectRatio,
            OnboardPosition = new Vector3(0, 2.95f, 0),
            FixedExternalPosition = new Vector3(0, 8, 15)
        };
        // 11 by 11 units with far plane 11, sized for the 5.5 unit light offset in
        // UpdateLightViewMatrix.
        _lightProjectionMatrix = Matrix.CreateOrthographic(11, 11, 0.1f, 11);
        _dustProjectionMatrix = Matrix.CreateOrthographic(50, 50, 0.1f, 1);
        // One-texel white star sprite, scaled in DrawSky by the star scale setting.
        _starTexture = new Texture2D(GraphicsDevice, 1, 1);
        _starTexture.SetData([
            Color.White
        ]);
        // One-texel half-transparent green, the same colour as the readouts, so stretched HUD
        // lines match the text.
        _hudLineTexture = new Texture2D(GraphicsDevice, 1, 1);
        _hudLineTexture.SetData([
            Color.FromNonPremultiplied(0, 255, 0, 128)
        ]);
        _spriteBatch = new SpriteBatch(GraphicsDevice);
        _menuTextColour = Color.GreenYellow;
        _readoutColour = Color.FromNonPremultiplied(0, 255, 0, 128);
        _random = new Random();
        _landerShadowMapRenderTarget = new RenderTarget2D(GraphicsDevice, ShadowMapSize,
            ShadowMapSize, false,
            SurfaceFormat.Color, DepthFormat.Depth24);

        // The base Initialize then leads the framework to call LoadContent, so the fields set
        // above exist by the time the assets are loaded.
        base.Initialize();
    }

    /// <summary>
    /// Loads effects before the models that get them assigned, and fonts and textures before the
    /// menus that take them.
    /// </summary>
    protected override void LoadContent()
    {
        _terrainLowEffect = Content.Load<Effect>("Effects/TerrainLowEffect");
        _terrainMediumEffect = Content.Load<Effect>("Effects/TerrainMediumEffect");
        _terrainHighEffect = Content.Load<Effect>("Effects/TerrainHighEffect");
        _sceneryObjectEffect = Content.Load<Effect>("Effects/SceneryObjectEffect");
        _shadowMapEffect = Content.Load<Effect>("Effects/ShadowMapEffect");
        _spacecraftLowEffect = Content.Load<Effect>("Effects/SpacecraftLowEffect");
        _spacecraftHighEffect = Content.Load<Effect>("Effects/SpacecraftHighEffect");
        _emissiveEffect = Content.Load<Effect>("Effects/EmissiveEffect");
        _moonTexture = Content.Load<Texture2D>("Textures/moon");
        _moonDetailTexture = Content.Load<Texture2D>("Textures/moonDetail");
        _rockTexture = Content.Load<Texture2D>("Textures/rock");
        _sunTexture = Content.Load<Texture2D>("Textures/sun");
        _exhaustTexture = Content.Load<Texture2D>("Textures/exhaust");
        _dustMaskTexture = Content.Load<Texture2D>("Textures/dustMask");
        _velocityCrosshairTexture = Content.Load<Texture2D>("Textures/velocityCrosshair");
        _landingMarkerTexture = Content.Load<Texture2D>("Textures/landingMarker");
        _hudCrosshairTexture = Content.Load<Texture2D>("Textures/hudCrosshair");
        _cameraNoiseTexture = Content.Load<Texture2D>("Textures/cameraNoise");
        _menuImageTexture = Content.Load<Texture2D>("Textures/menuImage");
        _menuIconsTexture = Content.Load<Texture2D>("Textures/menuIcons");
        _menuAerialMapTexture = Content.Load<Texture2D>("Textures/menuAerialMap");
        LoadLander();
        LoadExhaust();
        LoadSceneryObjects();
        _menuFont = Content.Load<SpriteFont>("Fonts/menuFont");
        _readoutFont = Content.Load<SpriteFont>("Fonts/readoutFont");
        LoadSounds();
        _mainMenu = new MainMenu(_menuTextColour, _menuFont, GraphicsDevice, _pixelScale);
        _flightSetupMenu = new FlightSetupMenu(_menuTextColour, _menuFont, _menuIconsTexture, _menuAerialMapTexture,
            GraphicsDevice, _pixelScale);
        _settingsMenu = new SettingsMenu(_menuTextColour, _menuFont, _menuIconsTexture, InitialSettingsParameters,
            GraphicsDevice, _pixelScale);
        _loadingMenu =
            new LoadingMenu(_menuTextColour, _menuIconsTexture, GraphicsDevice, _pixelScale);
        _controlsMenu =
            new ControlsMenu(_menuTextColour, _menuFont, _menuIconsTexture, GraphicsDevice, _pixelScale);
        _pauseMenu = new PauseMenu(_menuTextColour, _menuFont, GraphicsDevice, _pixelScale);
    }

    protected override void UnloadContent()
    {
    }

    /// <summary>
    /// One game tick: input first, so that menu state changes apply this tick, then sound upkeep,
    /// then the per-state work below.
    /// </summary>
    protected override void Update(GameTime gameTime)
    {
        ProcessInput();
        UpdateInGameSoundEffects();
        switch (_gameState)
        {
            case GameState.Running:
            case GameState.Replay:
                // Milliseconds is the whole-millisecond part of the elapsed time, so a 16.67 ms
                // frame gives 0.016 seconds.
                _simTimeDelta = gameTime.ElapsedGameTime.Milliseconds / 1000f;
                switch (_gameState)
                {
                    case GameState.Running:
                        // A crash or 5 seconds of lost signal freezes the live simulation. The
                        // crash sound is requested only while the Crash group has no trigger time
                        // yet.
                        if (_lander.State.Crashed || _cameraSignalLossTimer >= 5)
                        {
                            _simTimeDelta = 0;
                            if (_lander.State.Crashed && !_allInGameSoundEffectGroups
                                                          .First(g => g.ID == InGameSoundEffectGroupID.Crash)
                                                          .TimeSinceLastTrigger
                                                          .HasValue)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.Crash);
                            }
                        }
                        else
                        {
                            // The loss timer runs only while the signal is completely gone, and
                            // any nonzero strength clears it.
                            if (_cameraSignalStrength == 0)
                            {
                                _cameraSignalLossTimer += _simTimeDelta;
                            }
                            else
                            {
                                _cameraSignalLossTimer = 0;
                            }

                            // Scoring needs contact, a speed below 0.1 and an angular speed below
                            // 0.02, held for 5 continuous simulated seconds.
                            if (!_registeredSuccessfulLanding &&
                                _lander.State.TouchdownTimer != null &&
                                _lander.State.Velocity.Length() < 0.1f &&
                                _lander.State.AngularVelocity.Length() < 0.02f)
                            {
                                _scoreTimer += _simTimeDelta;
                                if (_scoreTimer >= 5)
                                {
                                    // Scoring also plays the success sound and places the EVA
                                    // point 10 units ahead of the lander. That placement makes the
                                    // EVA camera mode available.
                                    _controlsMenu.Score =
                                        CalculateScore().ToString("N0", CultureInfo.InvariantCulture);
                                    RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.Success);
                                    _camera.EvaReferencePointPosition = _lander.State.Position +
                                                                        10f * _lander.State.Orientation.Forward;
                                    _registeredSuccessfulLanding = true;
                                }
                            }
                            else
                            {
                                _scoreTimer = 0;
                            }

                            // A callout fires when the altitude crosses a mark between frames. In
                            // the else chain, a frame that crosses several marks plays only the
                            // highest one.
                            if (_landerPreviousRadioAltitude > 1000 && _lander.State.RadioAltitude <= 1000)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceOneThousand);
                            }
                            else if (_landerPreviousRadioAltitude > 750 && _lander.State.RadioAltitude <= 750)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceSevenFifty);
                            }
                            else if (_landerPreviousRadioAltitude > 500 && _lander.State.RadioAltitude <= 500)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceFiveHundred);
                            }
                            else if (_landerPreviousRadioAltitude > 250 && _lander.State.RadioAltitude <= 250)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceTwoFifty);
                            }
                            else if (_landerPreviousRadioAltitude > 100 && _lander.State.RadioAltitude <= 100)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceOneHundred);
                            }
                            else if (_landerPreviousRadioAltitude > 50 && _lander.State.RadioAltitude <= 50)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceFifty);
                            }
                            else if (_landerPreviousRadioAltitude > 25 && _lander.State.RadioAltitude <= 25)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceTwentyFive);
                            }
                            else if (_landerPreviousRadioAltitude > 10 && _lander.State.RadioAltitude <= 10)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceTen);
                            }
                            else if (_landerPreviousRadioAltitude > 5 && _lander.State.RadioAltitude <= 5)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceFive);
                            }

                            // The fuel callouts at 75, 50, 25 and 10 percent use the same crossing
                            // rule and play at most one per frame.
                            if (_landerPreviousFuelPercent > 75 && _lander.State.FuelPercent <= 75)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceFuelSeventyFive);
                            }
                            else if (_landerPreviousFuelPercent > 50 && _lander.State.FuelPercent <= 50)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceFuelFifty);
                            }
                            else if (_landerPreviousFuelPercent > 25 && _lander.State.FuelPercent <= 25)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceFuelTwentyFive);
                            }
                            else if (_landerPreviousFuelPercent > 10 && _lander.State.FuelPercent <= 10)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceFuelTen);
                            }

                            // The contact callout is requested while its group has no trigger
                            // time, which ties it to the first touchdown of the flight.
                            if (_lander.State.TouchdownTimer != null &&
                                !_allInGameSoundEffectGroups
                                    .First(g => g.ID == InGameSoundEffectGroupID.VoiceContact)
                                    .TimeSinceLastTrigger
                                    .HasValue)
                            {
                                RequestInGameSoundEffectGroup(InGameSoundEffectGroupID.VoiceContact);
                            }

                            _landerPreviousFuelPercent = _lander.State.FuelPercent;
                            _landerPreviousRadioAltitude = _lander.State.RadioAltitude;
                            // Target per axis is −1, 0 or +1. After a successful landing they all
                            // stay 0, so the RCS winds down and throttle input is ignored.
                            sbyte[] targetRcsThrusterStates = new sbyte[(int)RCSThrusterAxis.NumberOfAxis];
                            if (!_registeredSuccessfulLanding)
                            {
                                // Quadrant 0 raises thrust and 2 lowers it, by one percent per
                                // tick rather than per second. Quadrants 1 and 3 yaw through axis
                                // 0.
                                switch (_controlsMenu.RudderThrottleQuadrant)
                                {
                                    case 0:
                                        _lander.State.EngineThrustPercent += 1;
                                        break;
                                    case 1:
                                        targetRcsThrusterStates[0] = -1;
                                        break;
                                    case 2:
                                        _lander.State.EngineThrustPercent -= 1;
                                        break;
                                    case 3:
                                        targetRcsThrusterStates[0] = 1;
                                        break;
                                }

                                // Even octants drive one axis: 0 is pitch −1, 2 is roll +1, 4 is
                                // pitch +1 and 6 is roll −1. Odd octants combine the two
                                // neighbouring axes.
                                switch (_controlsMenu.StickOctant)
                                {
                                    case 0:
                                        targetRcsThrusterStates[1] = -1;
                                        break;
                                    case 1:
                                        targetRcsThrusterStates[1] = -1;
                                        targetRcsThrusterStates[2] = 1;
                                        break;
                                    case 2:
                                        targetRcsThrusterStates[2] = 1;
                                        break;
                                    case 3:
                                        targetRcsThrusterStates[2] = 1;
                                        targetRcsThrusterStates[1] = 1;
                                        break;
                                    case 4:
                                        targetRcsThrusterStates[1] = 1;
                                        break;
                                    case 5:
                                        targetRcsThrusterStates[1] = 1;
                                        targetRcsThrusterStates[2] = -1;
                                        break;
                                    case 6:
                                        targetRcsThrusterStates[2] = -1;
                                        break;
                                    case 7:
                                        targetRcsThrusterStates[2] = -1;
                                        targetRcsThrusterStates[1] = -1;
                                        break;
                                }
                            }

                            // The step is the attack rate times the frame time, so the RCS ramps
                            // at the same rate per second at any frame rate.
                            float elapsedTimeScaledRateOfChange = RCSThruster.AttackRate * _simTimeDelta;
                            sbyte[] newRcsThrusterStates = new sbyte[(int)RCSThrusterAxis.NumberOfAxis];
                            for (int axisIndex = 0; axisIndex < (int)RCSThrusterAxis.NumberOfAxis; axisIndex++)
                            {
                                // With no input, a firing axis moves toward zero and is set to 0
                                // if the step would carry it past zero. For example, 5 with a step
                                // of 12 gives −7, and the sign change makes it 0.
                                if (targetRcsThrusterStates[axisIndex] == 0 &&
                                    _lander.State.RcsThrustPercents[axisIndex] != 0)
                                {
                                    int sign = Math.Sign(_lander.State.RcsThrustPercents[axisIndex]);
                                    float valueAfterBringDown = _lander.State.RcsThrustPercents[axisIndex] -
                                                                sign * elapsedTimeScaledRateOfChange;
                                    newRcsThrusterStates[axisIndex] = (sbyte)(Math.Sign(valueAfterBringDown) != sign
                                        ? 0
                                        : valueAfterBringDown);
                                }
                                else if (targetRcsThrusterStates[axisIndex] != 0)
                                {
                                    // With input, the axis moves by the step toward the target
                                    // sign, reversing through zero if needed, and is clamped to
                                    // −100 and 100 before the cast to sbyte.
                                    float newValue = _lander.State.RcsThrustPercents[axisIndex] +
                                                     targetRcsThrusterStates[axisIndex] *
                                                     elapsedTimeScaledRateOfChange;
                                    newRcsThrusterStates[axisIndex] =
                                        (sbyte)(newValue > 100 ? 100 : newValue < -100 ? -100 : newValue);
                                }
                            }

                            _lander.State.RcsThrustPercents = newRcsThrusterStates;
                            if (_camera.Mode == CameraMode.Eva)
                            {
                                // On EVA, a throttle push starts a hop only while the EVA point is
                                // nearly at rest, which stops a push from being repeated in
                                // mid-air.
                                if (_controlsMenu.RudderThrottleQuadrant != null &&
                                    _camera.EvaReferencePointVelocity.Length() < 0.1f)
                                {
                                    Vector2 lookDirection = Vector2.Normalize(
                                        new Vector2(_camera.LookDirection.X, _camera.LookDirection.Z));
                                    switch (_controlsMenu.RudderThrottleQuadrant)
                                    {
                                        case 0:
                                            // The hop is 5 units per second at 45°, since one
                                            // horizontal unit of look direction is paired with one
                                            // unit up before normalising. Quadrant 2 hops
                                            // backwards.
                                            _camera.EvaReferencePointVelocity = 5 * Vector3.Normalize(
                                                new Vector3(lookDirection.X, 1,
                                                    lookDirection.Y));
                                            break;
                                        case 2:
                                            _camera.EvaReferencePointVelocity = 5 * Vector3.Normalize(
                                                new Vector3(-lookDirection.X, 1,
                                                    -lookDirection.Y));
                                            break;
                                    }
                                }
                            }

                            if (!_registeredSuccessfulLanding)
                            {
                                // Appends a frame to the last keyframe until it holds
                                // FramesPerKeyframe frames, then opens a new keyframe that stores
                                // the full state. It is recorded before the physics step that uses
                                // this frame time.
                                Keyframe lastKeyframe = _activeReplayData.Keyframes.Last();
                                if (lastKeyframe.Frames.Count < ReplayData.FramesPerKeyframe)
                                {
                                    lastKeyframe.Frames.Add(new Frame(_simTimeDelta, _lander.State));
                                }
                                else
                                {
                                    _activeReplayData.Keyframes.Add(new Keyframe(_simTimeDelta,
                                        _lander.State));
                                }
                            }

                            // Steps the EVA point. Below ground it is pushed out along the ground
                            // normal with a stiffness of 100 and damped by 15 times its velocity.
                            // Within 10 units of the lander it is pushed away by 25 per unit of
                            // overlap, and gravity always applies.
                            if (_camera.EvaReferencePointPosition != null)
                            {
                                Vector3 evaPointCompensationAcceleration = Vector3.Zero;
                                float groundDistance = _world.GetGridHeight(_camera.EvaReferencePointPosition.Value) -
                                                       _camera.EvaReferencePointPosition.Value.Y;
                                if (groundDistance >= 0)
                                {
                                    Vector3 referencePointGroundNormal =
                                        _moonHeightProvider.GetNormalFromFiniteOffset(
                                            _camera.EvaReferencePointPosition.Value);
                                    evaPointCompensationAcceleration +=
                                        100 * referencePointGroundNormal * groundDistance -
                                        15 * _camera.EvaReferencePointVelocity;
                                }

                                Vector3 targetDirection =
                                    _camera.EvaReferencePointPosition.Value - _lander.State.Position;
                                float targetDistance = 10 - targetDirection.Length();
                                if (targetDistance >= 0)
                                {
                                    Vector3 targetDirectionNormalised = Vector3.Normalize(targetDirection);
                                    evaPointCompensationAcceleration += 25 * targetDirectionNormalised *
                                                                        targetDistance;
                                }

                                Vector3 evaPointAcceleration = _gravityAcceleration +
                                                               evaPointCompensationAcceleration;
                                _camera.ApplyEvaReferencePointPhysics(evaPointAcceleration, _simTimeDelta);
                            }
                        }

                        break;
                    case GameState.Replay:
                        // Plays one recorded frame per tick with the recorded frame time, so the
                        // same physics runs again from the recorded inputs.
                        Keyframe activeKeyframe = _activeReplayData.Keyframes[_activeReplayKeyframe];
                        Frame activeFrame = activeKeyframe.Frames[_activeReplayFrame];
                        _simTimeDelta = activeFrame.TimeDelta;
                        // At frame 0 the full lander state is restored from the keyframe, so
                        // replay jumps land on an exact stored state.
                        if (_activeReplayFrame == 0)
                        {
                            _lander.State.Position = activeKeyframe.Position;
                            _lander.State.Velocity = activeKeyframe.Velocity;
                            _lander.State.Orientation = activeKeyframe.Orientation;
                            _lander.State.AngularVelocity = activeKeyframe.AngularVelocity;
                            _lander.State.FuelPercent = activeKeyframe.FuelPercent;
                            _lander.State.RcsFuelPercent = activeKeyframe.RcsFuelPercent;
                            _lander.State.RadioAltitude = activeKeyframe.RadioAltitude;
                            _lander.State.TouchdownTimer = activeKeyframe.TouchdownTimer;
                            _lander.State.Crashed = activeKeyframe.Crashed;
                        }

                        _lander.State.EngineThrustPercent = activeFrame.EngineThrustPercent;
                        _lander.State.RcsThrustPercents = activeFrame.RcsThrustPercents;
                        // Moves to the next frame, then to the next keyframe. After the last frame
                        // the time step becomes 0, and replay holds on the final state.
                        if (_activeReplayFrame < activeKeyframe.Frames.Count - 1)
                        {
                            _activeReplayFrame++;
                        }
                        else if (_activeReplayKeyframe < _activeReplayData.Keyframes.Count - 1)
                        {
                            _activeReplayFrame = 0;
                            _activeReplayKeyframe++;
                        }
                        else
                        {
                            _simTimeDelta = 0;
                        }

                        break;
                }

                // After touchdown, thrust is multiplied by 1 minus the contact time on each frame.
                // At 0.5 seconds the thrust is halved that frame, and at 1 second or later it goes
                // to 0.
                if (_lander.State.TouchdownTimer != null && _simTimeDelta != 0)
                {
                    _lander.State.EngineThrustPercent =
                        (sbyte)(_lander.State.EngineThrustPercent * Globals.Clamp(1 - _lander.State.TouchdownTimer.Value, 0, 1));
                    _lander.State.TouchdownTimer += _simTimeDelta;
                }

                // An empty main tank cuts the engine, and an empty RCS tank zeroes every axis.
                if (_lander.State.FuelPercent == 0)
                {
                    _lander.State.EngineThrustPercent = 0;
                }

                if (_lander.State.RcsFuelPercent == 0)
                {
                    _lander.State.RcsThrustPercents = new sbyte[(int)RCSThrusterAxis.NumberOfAxis];
                }

                // With FuelLevelMode Unlimited, no fuel is consumed and the fuel readouts are hidden.
                if (_flightSetupMenu.Parameters.FuelLevelMode != FuelLevelMode.Unlimited)
                {
                    // At full thrust the main tank lasts 120 seconds in Medium and 90 in the other
                    // limited mode. For example, Medium at 50% for 0.016 seconds uses 100/120 ×
                    // 0.5 × 0.016 ≈ 0.0067 percent.
                    _lander.State.FuelPercent -=
                        (100f / (_flightSetupMenu.Parameters.FuelLevelMode == FuelLevelMode.Medium
                            ? 120f
                            : 90f)) * _lander.State.EngineThrustPercent / 100f * _simTimeDelta;
                    // RCS use is the sum of the absolute axis values over 300, so all three axes
                    // at 100 empty the tank in 30 seconds in Medium or 20 otherwise.
                    _lander.State.RcsFuelPercent -=
                        (100f / (_flightSetupMenu.Parameters.FuelLevelMode == FuelLevelMode.Medium
                            ? 30f
                            : 20f)) *
                        _lander.State.RcsThrustPercents.Sum(x => Math.Abs((int)x)) / 300f * _simTimeDelta;
                }

                // Each leg in contact acts as a spring, 20 times the ground penetration along the
                // surface normal, damped by 1.5 times the contact point's velocity. Forces add up
                // and give torque about the lander origin.
                Vector3 landingLegCompensationForce = Vector3.Zero;
                Vector3 landingLegCompensationTorque = Vector3.Zero;
                foreach (LandingLeg landingLeg in _lander.LandingLegs)
                {
                    // Compression is cleared each frame, so a leg that has lifted off is drawn
                    // fully extended.
                    landingLeg.CompressionValue = 0;
                    Vector3 contactPointOffset =
                        Vector3.Transform(landingLeg.ContactPoint, _lander.State.Orientation);
                    Vector3 contactPointWorld = _lander.State.Position + contactPointOffset;
                    float groundDistance =
                        _world.GetGridHeight(contactPointWorld) -
                        contactPointWorld.Y;
                    if (groundDistance >= 0)
                    {
                        Vector3 surfaceNormal =
                            _moonHeightProvider.GetNormalFromFiniteOffset(contactPointWorld);
                        // The contact point's velocity includes rotation, as angular velocity
                        // crossed with the offset of the contact point.
                        Vector3 localVelocity = _lander.State.Velocity +
                                                Vector3.Cross(_lander.State.AngularVelocity, contactPointOffset);
                        Vector3 legForce = 20 * surfaceNormal * groundDistance - 1.5f * localVelocity;
                        landingLegCompensationForce += legForce;
                        landingLegCompensationTorque += Vector3.Cross(contactPointOffset, legForce);
                        // Visual compression is the penetration projected onto the leg's
                        // compression direction in world space, clamped from 0 to 0.9.
                        landingLeg.CompressionValue = Globals.Clamp(groundDistance *
                                                                    Vector3.Dot(surfaceNormal,
                                                                        Vector3.Transform(
                                                                            landingLeg.CompressionVector,
                                                                            _lander.State.Orientation)), 0, 0.9f);
                        // The first leg contact starts the touchdown timer, which stays set for
                        // the rest of the flight unless a state is restored.
                        if (_lander.State.TouchdownTimer == null)
                        {
                            _lander.State.TouchdownTimer = 0;
                        }

                        // The peaks for scoring are tracked only in live flight and only while the
                        // contact point moves into the surface. The lateral speed is the part of
                        // the contact velocity left after removing its normal part.
                        if (_gameState == GameState.Running)
                        {
                            float normalVelocity = Vector3.Dot(localVelocity, surfaceNormal);
                            if (normalVelocity < 0)
                            {
                                _scoreParameters.MaxLegForce =
                                    Math.Max(_scoreParameters.MaxLegForce, legForce.Length());
                                _scoreParameters.MaxVerticalSpeed =
                                    Math.Max(_scoreParameters.MaxVerticalSpeed, Math.Abs(normalVelocity));
                                float localVelocityLength = localVelocity.Length();
                                _scoreParameters.MaxLateralSpeed = Math.Max(_scoreParameters.MaxLateralSpeed,
                                    (float)Math.Sqrt(Math.Abs((localVelocityLength * localVelocityLength) -
                                                              (normalVelocity * normalVelocity))));
                            }
                        }
                    }
                }

                // After a successful landing in live flight, the lander is held still and the
                // physics step is skipped.
                if (_gameState == GameState.Running && _registeredSuccessfulLanding)
                {
                    _lander.State.Velocity = Vector3.Zero;
                    _lander.State.AngularVelocity = Vector3.Zero;
                }
                else
                {
                    // Full thrust gives 3.24 upward along the lander's up axis, twice the 1.62 of
                    // gravity, so a level lander hovers at 50% thrust. Leg forces and torques are
                    // added to the thrust and RCS terms.
                    Vector3 linearAcceleration = _gravityAcceleration +
                                                 ((3.24f * _lander.State.EngineThrustPercent / 100) *
                                                  _lander.State.Orientation.Up) + landingLegCompensationForce;
                    // RCS axis 0 drives rotation about local Y, axis 1 about X, and axis 2 about
                    // −Z, each scaled to 0.1 rad/s² at 100% (0.15 in Easy mode). Easy mode
                    // subtracts the angular velocity as damping.
                    Vector3 angularAcceleration = Vector3.Transform(
                        (_flightSetupMenu.Parameters.ControlsMode == ControlsMode.Easy
                            ? 0.15f
                            : 0.1f) *
                        new Vector3(_lander.State.RcsThrustPercents[1],
                            _lander.State.RcsThrustPercents[0],
                            -_lander.State.RcsThrustPercents[2]) / 100,
                        _lander.State.Orientation) - ((_flightSetupMenu.Parameters.ControlsMode
                                                       == ControlsMode.Easy
                        ? 1
                        : 0) * _lander.State.AngularVelocity) + landingLegCompensationTorque;
                    _lander.ApplyPhysics(linearAcceleration, angularAcceleration, _simTimeDelta);
                }

                // Radio altitude is the clearance of the lowest foot, which is negative when a
                // foot is pressed into the ground.
                float minimumLegDistance = float.MaxValue;
                foreach (LandingLeg landingLeg in _lander.LandingLegs)
                {
                    Vector3 contactPointWorldSpace =
                        _lander.State.Position +
                        Vector3.Transform(landingLeg.ContactPoint, _lander.State.Orientation);
                    float distanceToGround = contactPointWorldSpace.Y -
                                             _world.GetGridHeight(contactPointWorldSpace);
                    if (distanceToGround < minimumLegDistance)
                    {
                        minimumLegDistance = distanceToGround;
                    }
                }

                _lander.State.RadioAltitude = minimumLegDistance;
                if (_camera.Mode == CameraMode.Spot)
                {
                    // The zoom pad changes the spot distance by 0.01 per input unit, divided by
                    // _pixelScale.
                    _camera.SpotDistance += 0.01f * _controlsMenu.ZoomPadDelta / _pixelScale;
                }
                else if (_camera.Mode == CameraMode.FreeFlight)
                {
                    // The left stick moves the free-flight point sideways and along the look
                    // direction at 3 times the scaled offset. Any stick input stops tracking of
                    // the lander.
                    if (_controlsMenu.FreeFlightCameraLeftStickOffset != null)
                    {
                        _camera.FreeFlightTrackSpacecraft = false;
                        Vector2 freeFlightCameraOffset = _controlsMenu.FreeFlightCameraLeftStickOffset.Value *
                                                         _camera.TouchSensitivity / _pixelScale;
                        Vector3 freeFlightCameraSideMotionDirection = Vector3.Normalize(Vector3.Cross(
                            _camera.LookDirection, _camera.UpDirection));
                        _camera.FreeFlightReferencePointPosition += 3f *
                                                                    ((freeFlightCameraSideMotionDirection *
                                                                      freeFlightCameraOffset.X) -
                                                                     (_camera.LookDirection *
                                                                      freeFlightCameraOffset.Y));
                        float referencePointGroundHeight =
                            _world.GetGridHeight(_camera.FreeFlightReferencePointPosition);
                        // The free-flight point is kept at least 3 units above the terrain under
                        // it.
                        if (_camera.FreeFlightReferencePointPosition.Y -
                            referencePointGroundHeight < 3)
                        {
                            _camera.FreeFlightReferencePointPosition = new Vector3(
                                _camera.FreeFlightReferencePointPosition.X,
                                referencePointGroundHeight + 3,
                                _camera.FreeFlightReferencePointPosition.Z);
                        }
                    }

                    if (_controlsMenu.FreeFlightCameraRightStickOffset != null)
                    {
                        _camera.FreeFlightTrackSpacecraft = false;
                        Vector2 freeFlightCameraOffset = _controlsMenu.FreeFlightCameraRightStickOffset.Value *
                                                         _camera.TouchSensitivity / _pixelScale;
                        // The right stick turns the view by 0.04 radians per scaled input unit.
                        _camera.FreeFlightAzimuthAngle += freeFlightCameraOffset.X * 0.04f;
                        _camera.FreeFlightAltitudeAngle -= freeFlightCameraOffset.Y * 0.04f;
                    }

                    // Tracking aims the camera at the lander. Azimuth is atan2 of X against −Z,
                    // and the altitude angle is the arcsine of the vertical part of the unit
                    // direction.
                    if (_camera.FreeFlightTrackSpacecraft)
                    {
                        Vector3 direction = Vector3.Normalize(_lander.State.Position -
                                                              _camera.FreeFlightReferencePointPosition);
                        if (direction.X == 0 && direction.Z == 0)
                        {
                            _camera.FreeFlightAzimuthAngle = 0;
                        }
                        else
                        {
                            Vector2 normalizedDirection =
                                Vector2.Normalize(new Vector2(direction.X, direction.Z));
                            _camera.FreeFlightAzimuthAngle = (float)Math.Atan2(normalizedDirection.X,
                                -normalizedDirection.Y);
                        }

                        _camera.FreeFlightAltitudeAngle = (float)Math.Asin(direction.Y);
                    }

                    _camera.FreeFlightFieldOfView += 0.01f * _controlsMenu.ZoomPadDelta / _pixelScale;
                }

                // The camera and light are updated after every change to the lander and the
                // camera, so Draw sees matrices from this tick.
                _camera.Update(_lander.State.Position, _lander.State.Orientation);
                UpdateLightViewMatrix();
                _dustBlastRotationVector = Vector3.Transform(_dustBlastRotationVector,
                    Matrix.CreateRotationY(_simTimeDelta));
                if (_simTimeDelta != 0)
                {
                    _cameraNoiseScrollX = _random.Next(256);
                    _cameraNoiseScrollY = _random.Next(256);
                }

                // Signal strength is 1 unless the lander is too high or too far, or low and away
                // from the centre. It reaches 0 beyond 5500 laterally, above 3500, or below 150
                // height with more than 2500 lateral distance. For example, lateral 3000 at height
                // 100 loses the signal.
                float lateralDistance =
                    new Vector2(_lander.State.Position.X, _lander.State.Position.Z).Length();
                float distanceScore =
                    Math.Min((5500 - lateralDistance) / 500, (3500 - _lander.State.Position.Y) / 500);
                float altitudeScore = Math.Max((_lander.State.Position.Y - 150) / 50,
                    (2500 - lateralDistance) / 200);
                _cameraSignalStrength = Globals.Clamp(Math.Min(distanceScore, altitudeScore),
                    0, 1);
                // Any crash point touching or under the terrain sets Crashed. The flag stays set
                // until a keyframe or resume state replaces it.
                foreach (Vector3 crashContactPoint in _lander.CrashContactPoints)
                {
                    Vector3 crashContactPointWorldSpace = _lander.State.Position +
                                                          Vector3.Transform(crashContactPoint,
                                                              _lander.State.Orientation);
                    float groundDistance =
                        _world.GetGridHeight(crashContactPointWorldSpace) -
                        crashContactPointWorldSpace.Y;
                    if (groundDistance >= 0)
                    {
                        _lander.State.Crashed = true;
                    }
                }

                break;
            case GameState.Loading:
                // Once the worker thread has ended, the normal frame rate comes back and the
                // flight begins.
                if (!_loadingThread.IsAlive)
                {
                    TargetElapsedTime = _defaultTargetElapsedTime;
                    _gameState = GameState.Running;
                }

                break;
            case GameState.Unloading:
                if (!_loadingThread.IsAlive)
                {
                    TargetElapsedTime = _defaultTargetElapsedTime;
                    _gameState = GameState.MainMenu;
                }

                break;
        }

        base.Update(gameTime);
    }

    /// <summary>
    /// When flying or replaying, the lander shadow map is rendered first into its own target, and
    /// then the scene is drawn to the back buffer. The menus are drawn last in every state, so they
    /// sit on top.
    /// </summary>
    protected override void Draw(GameTime gameTime)
    {
        if (_gameState == GameState.Running || _gameState == GameState.Replay)
        {
            GraphicsDevice.SetRenderTarget(_landerShadowMapRenderTarget);
            // The shadow target is cleared to white before the lander depth is drawn into it.
            GraphicsDevice.Clear(Color.White);
            DrawLanderShadowMap();
        }

        // Switching back to the back buffer also frees the shadow target to be sampled as a
        // texture in the passes below.
        GraphicsDevice.SetRenderTarget(null);
        GraphicsDevice.Clear(Color.Black);
        if (_gameState == GameState.Running || _gameState == GameState.Replay)
        {
            // The sky goes first so the terrain and models draw over it.
            DrawSky();
            DrawTerrain();
            DrawSceneryObjects();
            // In the onboard camera the lander and its plumes are not drawn. The plumes follow the
            // opaque lander so their blending lies over it.
            if (_camera.Mode != CameraMode.Onboard)
            {
                DrawLander();
                DrawExhausts();
            }

            if (_hudMode != HudMode.Off)
            {
                DrawHUD();
            }

            DrawOverlays();
        }

        DrawMenus();
        base.Draw(gameTime);
    }
}
