/*
 * Drives whole flights through the shared game host: each test taps menu rectangles read from the
 * game's private fields, waits on frames, and reads the game's state back on the game thread. The
 * helpers run in a fixed order: the main menu's fly button opens set-up, BeginFlight waits for the
 * Running state, and ExitFlight pauses and exits until the main menu is back. Every flight test
 * ends with ExitFlight, so the next test in the collection starts from the main menu. PlaceLander
 * writes the lander's state directly, and MenuTextDrawnAtCentre draws a frame and reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using PeriluneCore.Craft;
using PeriluneCore.Environment;
using PeriluneCore.Utility;
using PeriluneCore.Utility.Enums;
using Xunit;

namespace Perilune.Tests;

/// <summary>
/// The flight jobs, each driven by touches from the main menu and read from the game's own state
/// and drawn frames. Where a job needs a lander in a given place (on the ground, crashed, out of
/// range), the test puts it there, as flying it there by touch would take minutes.
/// </summary>
[Collection("Game")]
public class FlightTests
{
    /// <summary>
    /// One host is shared by every class in the "Game" collection, so any state a test leaves
    /// behind carries into the next test.
    /// </summary>
    private readonly GameHost _host;

    public FlightTests(GameHost host)
    {
        _host = host;
    }

    /// <summary>
    /// Each of these accessors reads the game's private field on the game thread every time it is
    /// used.
    /// </summary>
    private GameState State => _host.Field<GameState>("_gameState");

    private Spacecraft Lander => _host.Field<Spacecraft>("_lander");

    private Camera Camera => _host.Field<Camera>("_camera");

    /// <summary>
    /// Fetched afresh on each access: the set-up menu field is found on the game, and its public
    /// Parameters property is read by reflection on the game thread.
    /// </summary>
    private LoadGameParameters SetupParameters => _host.OnGameThread(() => GameHost.Field<object>(_host.Game, "_flightSetupMenu")
        .GetType().GetProperty("Parameters").GetValue(GameHost.Field<object>(_host.Game, "_flightSetupMenu")) as LoadGameParameters);

    private object ControlsMenu => _host.Field<object>("_controlsMenu");

    /// <summary>
    /// Runs the lambda through the host on the game thread and hands back what it returned, so
    /// several related values can be taken together in one tuple.
    /// </summary>
    private T Read<T>(Func<T> read) => _host.OnGameThread(read);

    private void TapKeys(string keys)
    {
        // The keypad's top-left corner; each key is located by its column and row from here.
        var keypad = _host.Button("_flightSetupMenu", "_landingSiteKeyboardRectangle");
        foreach (var key in keys)
        {
            // Digits 1-5 and 6-0 fill the first two rows; delete, random and enter are columns 0, 2
            // and 4 of the third.
            var (column, row) = key switch
            {
                'd' => (0, 2),
                'r' => (2, 2),
                'e' => (4, 2),
                '0' => (4, 1),
                _ => ((key - '1') % 5, (key - '1') / 5),
            };
            // Keys are 32-pixel squares, and the tap lands at a key's centre: '7' is tapped at (X
            // + 48, Y + 48).
            _host.Tap(new Vector2(keypad.X + 32 * column + 16, keypad.Y + 32 * row + 16));
        }
    }

    /// <summary>
    /// Opens the landing-site entry, then taps delete, each digit of the seed in turn and enter.
    /// </summary>
    private void SetSeed(int seed)
    {
        _host.Tap(_host.Button("_flightSetupMenu", "_landingSiteRectangle"));
        TapKeys("d" + seed + "e");
    }

    private void BeginFlight()
    {
        // The wait uses the static Field directly because the lambda already runs on the game
        // thread.
        _host.Tap(_host.Button("_flightSetupMenu", "_beginFlightRectangle"));
        _host.WaitUntil(() => GameHost.Field<GameState>(_host.Game, "_gameState") == GameState.Running);
        // Five more frames run after the state turns Running before any test reads the flight.
        _host.WaitFrames(5);
    }

    private void ExitFlight()
    {
        // The pause button must leave the game Paused before the pause menu's exit button exists
        // to be tapped.
        _host.Tap(_host.Button("_controlsMenu", "_pauseRectangle"));
        Assert.Equal(GameState.Paused, State);
        _host.Tap(_host.Button("_pauseMenu", "_exitRectangle"));
        // Returns only once the main menu is back, the state every test expects to start from.
        _host.WaitUntil(() => GameHost.Field<GameState>(_host.Game, "_gameState") == GameState.MainMenu);
    }

    /// <summary>Puts the lander at rest, upright, with its legs' contact points at the given height over the ground.</summary>
    private void PlaceLander(Vector3 lateralPosition, float legClearance)
    {
        _host.OnGameThread(() =>
        {
            var world = GameHost.Field<World>(_host.Game, "_world");
            var lander = GameHost.Field<Spacecraft>(_host.Game, "_lander");
            // Only the X and Z of lateralPosition are used; the height is the grid height there,
            // plus a fixed offset, plus legClearance, so a negative clearance sinks the lander
            // into the ground.
            lander.State.Position = new Vector3(lateralPosition.X,
                world.GetGridHeight(lateralPosition) + 2.52349f + legClearance, lateralPosition.Z);
            // Zeroing both velocities, the orientation and the thrust leaves the lander at rest,
            // upright and with its engine off, whatever it was doing before.
            lander.State.Velocity = Vector3.Zero;
            lander.State.AngularVelocity = Vector3.Zero;
            lander.State.Orientation = Matrix.Identity;
            lander.State.EngineThrustPercent = 0;
        });
    }

    private bool MenuTextDrawnAtCentre()
    {
        // The viewport is read on the game thread so the box below is centred on the size the game
        // is drawing at.
        var viewport = _host.OnGameThread(() => _host.Game.GraphicsDevice.Viewport.Bounds);
        // True when any GreenYellow pixel falls in a 400 by 60 box around the screen centre; the
        // crash and signal-lost tests use this to see their centred message.
        return _host.Shows(Color.GreenYellow, new Rectangle(viewport.Center.X - 200, viewport.Center.Y - 30, 400, 60));
    }

    [Fact]
    public void FlightSetupSetsTheLandingSiteTheMapAndBothPages()
    {
        _host.Tap(_host.Button("_mainMenu", "_flyRectangle"));
        Assert.Equal(GameState.FlightSetup, State);

        SetSeed(123);
        Assert.Equal(123, SetupParameters.WorldSeed);
        // A digit that would take the entry past int.MaxValue is refused.
        SetSeed(2147483647);
        _host.Tap(_host.Button("_flightSetupMenu", "_landingSiteRectangle"));
        TapKeys("1e");
        Assert.Equal(int.MaxValue, SetupParameters.WorldSeed);

        _host.Tap(_host.Button("_flightSetupMenu", "_randomiseRectangle"));
        var randomised = SetupParameters;
        // A randomised height must be a multiple of 100 from 500 to 1500, and a speed a multiple
        // of 10 from 20 to 100.
        Assert.True(randomised.LanderHeight % 100 == 0 && randomised.LanderHeight is >= 500 and <= 1500);
        Assert.True(randomised.LanderSpeed % 10 == 0 && randomised.LanderSpeed is >= 20 and <= 100);

        var target = SetupParameters.TargetEnabled;
        _host.Tap(_host.Button("_flightSetupMenu", "_targetEnabledRectangle"));
        Assert.NotEqual(target, SetupParameters.TargetEnabled);

        // Drag the lander to the right of the map's centre and the sun to below it.
        var centre = _host.OnGameThread(() => GameHost.Field<Vector2>(GameHost.Field<object>(_host.Game, "_flightSetupMenu"), "_aerialMapPosition"));
        foreach (var (icon, to) in new[] { ("_aerialMapLanderPosition", new Vector2(100, 0)), ("_aerialMapSunPosition", new Vector2(0, 100)) })
        {
            var from = _host.OnGameThread(() => GameHost.Field<Vector2>(GameHost.Field<object>(_host.Game, "_flightSetupMenu"), icon));
            var id = _host.Press(from);
            _host.Drag(id, centre + to);
            _host.Release(id, centre + to);
        }
        // A drop 100 pixels right of centre reads as an azimuth of π/2 and a drop 100 pixels below
        // it reads as 0, to three decimal places.
        Assert.Equal(MathHelper.PiOver2, SetupParameters.LanderAzimuthAngle, 3);
        Assert.Equal(0f, SetupParameters.SunAzimuthAngle, 3);

        // Taps the fuel value until it reads Low, whatever mode a previous test left it in.
        while (SetupParameters.FuelLevelMode != FuelLevelMode.Low)
        {
            _host.Tap(_host.Button("_flightSetupMenu", "_fuelLevelValueRectangle"));
        }
        var controls = SetupParameters.ControlsMode;
        _host.Tap(_host.Button("_flightSetupMenu", "_controlsValueRectangle"));
        Assert.NotEqual(controls, SetupParameters.ControlsMode);

        // The height and speed sliders are on the second page.
        _host.Tap(_host.Button("_flightSetupMenu", "_pageForwardRectangle"));
        // Each slider is pressed at its centre and dragged to the given fraction of its width: 0
        // is the left end, 1 the right.
        foreach (var (slider, end) in new[] { ("_heightValueRectangle", 0f), ("_speedValueRectangle", 1f) })
        {
            var rectangle = _host.Button("_flightSetupMenu", slider);
            var id = _host.Press(rectangle.Center.ToVector2());
            var to = new Vector2(rectangle.X + end * rectangle.Width, rectangle.Center.Y);
            _host.Drag(id, to);
            _host.Release(id, to);
        }
        // The ends of the sliders give the lowest height and the highest speed, the same bounds
        // the randomise check allows.
        Assert.Equal(500, SetupParameters.LanderHeight);
        Assert.Equal(100, SetupParameters.LanderSpeed);
        // Turns back to the first page before leaving, so the set-up menu is on its first page
        // when another test opens it.
        _host.Tap(_host.Button("_flightSetupMenu", "_pageBackRectangle"));

        _host.Tap(_host.Button("_flightSetupMenu", "_backRectangle"));
        Assert.Equal(GameState.MainMenu, State);
    }

    [Fact]
    public void BeginFlightBuildsTheSameWorldFromTheSameSeedAndStartsAsSetUp()
    {
        // One entry per flight: the landing site, every scenery object's position and the grid
        // height at one fixed sample point.
        var worlds = new List<(Vector3 Site, Vector3[] Rocks, float Height)>();
        for (var flight = 0; flight < 2; flight++)
        {
            _host.Tap(_host.Button("_mainMenu", "_flyRectangle"));
            // Both flights use seed 4242, so any difference between them comes from building the
            // world.
            SetSeed(4242);
            // The target is switched on for both flights, whatever state the shared menu was in.
            if (!SetupParameters.TargetEnabled)
            {
                _host.Tap(_host.Button("_flightSetupMenu", "_targetEnabledRectangle"));
            }
            var setup = SetupParameters;
            BeginFlight();

            var state = Read(() => (Lander.State.Position, Lander.State.Velocity));
            // The expected start is at the set height on a circle of 3500 around the origin at the
            // set azimuth: azimuth π/2 gives (3500, height, 0).
            var start = new Vector3(3500 * MathF.Sin(setup.LanderAzimuthAngle), setup.LanderHeight, 3500 * MathF.Cos(setup.LanderAzimuthAngle));
            // The margin is twice the set speed, room for the frames the lander flew between
            // BeginFlight and this read.
            Assert.True(Vector3.Distance(start, state.Position) < setup.LanderSpeed * 2, $"{state.Position} is not near {start}");
            // Only the horizontal part of the velocity is compared with the set speed, to zero
            // decimal places.
            Assert.Equal(setup.LanderSpeed, new Vector2(state.Velocity.X, state.Velocity.Z).Length(), 0);

            worlds.Add(Read(() =>
            {
                var world = GameHost.Field<World>(_host.Game, "_world");
                return (world.LandingSite.Position, world.SceneryObjects.Select(o => o.Position).ToArray(), world.GetGridHeight(new Vector3(-1234, 0, 987)));
            }));
            ExitFlight();
        }

        Assert.Equal(worlds[0].Site, worlds[1].Site);
        // An empty scenery list would make the comparison below pass trivially, so at least one
        // object is required.
        Assert.NotEmpty(worlds[0].Rocks);
        Assert.Equal(worlds[0].Rocks, worlds[1].Rocks);
        Assert.Equal(worlds[0].Height, worlds[1].Height);
    }

    [Fact]
    public void JoysticksDriveEngineAndThrustersAndFuelRunsOut()
    {
        _host.Tap(_host.Button("_mainMenu", "_flyRectangle"));
        // Low fuel is picked so the in-flight check can expect fuel to have dropped noticeably,
        // within 1 to 99.5 percent.
        while (SetupParameters.FuelLevelMode != FuelLevelMode.Low)
        {
            _host.Tap(_host.Button("_flightSetupMenu", "_fuelLevelValueRectangle"));
        }
        BeginFlight();
        // The climb rate and the frame count are taken together so the elapsed frames can be
        // measured precisely.
        var (climbBefore, framesBefore) = Read(() => (Lander.State.Velocity.Y, _host.Frames));

        // Left joystick up: throttle up. Right joystick right: roll.
        var throttle = _host.OnGameThread(() => GameHost.Field<Vector2>(ControlsMenu, "_rudderThrottleNeutralPosition"));
        var stick = _host.OnGameThread(() => GameHost.Field<Vector2>(ControlsMenu, "_stickNeutralPosition"));
        var throttleId = _host.Press(throttle);
        // Dragging 50 pixels up from the throttle's neutral point throttles up, and the touch
        // stays held for the rest of the test.
        _host.Drag(throttleId, throttle - new Vector2(0, 50));
        var stickId = _host.Press(stick);
        _host.Drag(stickId, stick + new Vector2(50, 0));
        // The stick stays held while 60 frames run, so the thrusters keep firing the whole time.
        _host.WaitFrames(60);

        var flying = Read(() => (Frames: _host.Frames, Lander.State.EngineThrustPercent, Roll: Lander.State.RcsThrustPercents[2], Lander.State.Velocity.Y,
            Lander.State.FuelPercent, Lander.State.RcsFuelPercent, Lander.State.AngularVelocity));
        Assert.True(flying.EngineThrustPercent > 90);
        Assert.Equal(100, flying.Roll);
        // Gravity alone would have taken 1.62 m/s off the climb rate each second.
        Assert.True(flying.Y > climbBefore - 1.62f * 0.016f * (flying.Frames - framesBefore) + 0.5f, "the engine did not push the lander");
        Assert.InRange(flying.FuelPercent, 1, 99.5f);
        Assert.InRange(flying.RcsFuelPercent, 1, 99.5f);
        Assert.NotEqual(Vector3.Zero, flying.AngularVelocity);

        // The engine sound follows the throttle on the onboard camera.
        var engine = Read(() => GameHost.Field<List<InGameSoundEffectGroup>>(_host.Game, "_allInGameSoundEffectGroups")
            .First(g => g.ID == InGameSoundEffectGroupID.Engine).SoundEffectInstances[0].Volume);
        Assert.True(engine > 0.9f);

        _host.Release(stickId, stick + new Vector2(50, 0));
        _host.WaitFrames(10);
        // Releasing the stick must bring the roll thruster back to zero within ten frames.
        Assert.Equal(0, Read(() => Lander.State.RcsThrustPercents[2]));

        // An empty descent tank stops the engine whatever the throttle asks.
        _host.OnGameThread(() => Lander.State.FuelPercent = 0.2f);
        _host.WaitFrames(20);
        // After 20 frames the tank reads exactly zero and the engine thrust is zero, though the
        // throttle is still up.
        Assert.Equal((0f, (sbyte)0), Read(() => (Lander.State.FuelPercent, Lander.State.EngineThrustPercent)));
        // The throttle is released only after the check, so the zero thrust cannot come from the
        // throttle.
        _host.Release(throttleId, throttle - new Vector2(0, 50));

        ExitFlight();
    }

    [Fact]
    public void ALandingAtRestForFiveSecondsIsScoredAndOpensTheEvaCamera()
    {
        _host.Tap(_host.Button("_mainMenu", "_flyRectangle"));
        // The target is switched on so the landing site exists to be placed on.
        if (!SetupParameters.TargetEnabled)
        {
            _host.Tap(_host.Button("_flightSetupMenu", "_targetEnabledRectangle"));
        }
        BeginFlight();
        var site = Read(() => GameHost.Field<World>(_host.Game, "_world").LandingSite.Position);
        // The lander is set down 0.05 above the landing site, at rest and upright, and the game is
        // left to take it from there.
        PlaceLander(site, 0.05f);

        // The score stays null until the landing has counted; WaitUntil checks it once a frame for
        // up to 2000 frames.
        _host.WaitUntil(() => ((string)ControlsMenu.GetType().GetProperty("Score").GetValue(ControlsMenu)) != null);
        var score = Read(() => (string)ControlsMenu.GetType().GetProperty("Score").GetValue(ControlsMenu));
        // The score is text with thousands separators, such as "750,000", so it is parsed with the
        // invariant culture.
        Assert.InRange(int.Parse(score, System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture), 500000, 1000000);
        Assert.False(Read(() => Lander.State.Crashed));

        // Recording has stopped.
        var recorded = Read(() => GameHost.Field<PeriluneCore.Replay.ReplayData>(_host.Game, "_activeReplayData").Keyframes.Sum(k => k.Frames.Count));
        _host.WaitFrames(20);
        Assert.Equal(recorded, Read(() => GameHost.Field<PeriluneCore.Replay.ReplayData>(_host.Game, "_activeReplayData").Keyframes.Sum(k => k.Frames.Count)));

        // Touching the score hides it.
        _host.Tap(_host.Button("_controlsMenu", "_scoreRectangle"));
        Assert.Null(Read(() => ControlsMenu.GetType().GetProperty("Score").GetValue(ControlsMenu)));

        // The camera now cycles on to the EVA camera.
        foreach (var mode in new[] { CameraMode.Spot, CameraMode.FixedExternal, CameraMode.Eva, CameraMode.Onboard })
        {
            _host.Tap(_host.Button("_controlsMenu", "_changeCameraRectangle"));
            Assert.Equal(mode, Read(() => Camera.Mode));
        }

        ExitFlight();
    }

    [Fact]
    public void ACrashShowsCrashLandingAndFreezesTheFlight()
    {
        _host.Tap(_host.Button("_mainMenu", "_flyRectangle"));
        BeginFlight();
        // The lander keeps its current X and Z and is put 1.5 below its at-rest height, so its
        // legs are in the ground on the next frame.
        PlaceLander(Read(() => Lander.State.Position), -1.5f);
        _host.WaitFrames(3);

        Assert.True(Read(() => Lander.State.Crashed));
        var frozen = Read(() => Lander.State.Position);
        _host.WaitFrames(10);
        // A crashed flight must not move over ten more frames.
        Assert.Equal(frozen, Read(() => Lander.State.Position));
        Assert.True(MenuTextDrawnAtCentre(), "Crash landing is not shown");

        ExitFlight();
    }

    [Fact]
    public void LosingTheSignalForFiveSecondsShowsSignalLostAndFreezes()
    {
        _host.Tap(_host.Button("_mainMenu", "_flyRectangle"));
        BeginFlight();
        // Checked before the signal is lost, so the later check sees new text and not something
        // already drawn there.
        Assert.False(MenuTextDrawnAtCentre());
        // Moves the lander straight up over the origin to a height of 3600, out of the camera's
        // signal range.
        _host.OnGameThread(() => Lander.State.Position = new Vector3(0, 3600, 0));

        // The host waits, one frame at a time, until the game's own loss timer has counted to
        // five.
        _host.WaitUntil(() => GameHost.Field<float>(_host.Game, "_cameraSignalLossTimer") >= 5);
        Assert.Equal(0f, _host.Field<float>("_cameraSignalStrength"));
        var frozen = Read(() => Lander.State.Position);
        _host.WaitFrames(10);
        Assert.Equal(frozen, Read(() => Lander.State.Position));
        Assert.True(MenuTextDrawnAtCentre(), "SIGNAL LOST is not shown");

        ExitFlight();
    }

    [Fact]
    public void CameraButtonsCycleModesResetViewsAndToggleTheHud()
    {
        _host.Tap(_host.Button("_mainMenu", "_flyRectangle"));
        BeginFlight();

        // Before a landing there is no EVA camera.
        foreach (var (mode, hud) in new[] { (CameraMode.Spot, HudMode.Minimal), (CameraMode.FixedExternal, HudMode.Minimal), (CameraMode.Onboard, HudMode.Full) })
        {
            _host.Tap(_host.Button("_controlsMenu", "_changeCameraRectangle"));
            Assert.Equal((mode, hud), Read(() => (Camera.Mode, GameHost.Field<HudMode>(_host.Game, "_hudMode"))));
        }
        // The HUD button cycles from Full through Minimal and Off back to Full.
        foreach (var hud in new[] { HudMode.Minimal, HudMode.Off, HudMode.Full })
        {
            _host.Tap(_host.Button("_controlsMenu", "_toggleHudModeRectangle"));
            Assert.Equal(hud, _host.Field<HudMode>("_hudMode"));
        }

        // Dragging on the view looks up; reset looks ahead again.
        var middle = new Vector2(640, 400);
        var id = _host.Press(middle);
        _host.Drag(id, middle - new Vector2(0, 100));
        _host.Release(id, middle - new Vector2(0, 100));
        Assert.True(Read(() => Camera.OnboardAltitudeAngle) > 0.1f);
        _host.Tap(_host.Button("_controlsMenu", "_resetCameraRectangle"));
        Assert.Equal(0f, Read(() => Camera.OnboardAltitudeAngle));

        // The zoom pad moves the spot camera out.
        _host.Tap(_host.Button("_controlsMenu", "_changeCameraRectangle"));
        var pad = _host.Button("_controlsMenu", "_zoomPadRectangleWithStick");
        id = _host.Press(pad.Center.ToVector2());
        _host.Drag(id, pad.Center.ToVector2() + new Vector2(0, 100));
        // The pad is held 100 pixels below its centre for ten frames, so the camera keeps moving
        // out while it is held.
        _host.WaitFrames(10);
        _host.Release(id, pad.Center.ToVector2() + new Vector2(0, 100));
        Assert.True(Read(() => Camera.SpotDistance) > 25);
        _host.Tap(_host.Button("_controlsMenu", "_resetCameraRectangle"));
        // Reset puts the spot distance back to 20.
        Assert.Equal(20f, Read(() => Camera.SpotDistance));

        ExitFlight();
    }

    [Fact]
    public void PauseReplaysFromTheStartAndResumesTheLiveFlight()
    {
        _host.Tap(_host.Button("_mainMenu", "_flyRectangle"));
        BeginFlight();
        // The first keyframe holds where the recording began.
        var start = Read(() => GameHost.Field<PeriluneCore.Replay.ReplayData>(_host.Game, "_activeReplayData").Keyframes[0].Position);
        _host.WaitFrames(60);

        _host.Tap(_host.Button("_controlsMenu", "_pauseRectangle"));
        var live = Read(() => (Lander.State.Position, Lander.State.Velocity));
        _host.WaitFrames(10);
        // While paused the lander must stay where it was when the pause was tapped.
        Assert.Equal(live.Position, Read(() => Lander.State.Position));

        _host.Tap(_host.Button("_pauseMenu", "_replayRectangle"));
        Assert.Equal(GameState.Replay, State);
        // Starting the replay moves the lander back toward where recording began.
        Assert.True(Vector3.Distance(start, Read(() => Lander.State.Position)) < Vector3.Distance(start, live.Position));
        _host.WaitFrames(120);
        // The replay frame is read after 120 frames of play, so the back button has something to
        // step back from.
        var replayed = _host.Field<int>("_activeReplayFrame");
        _host.Tap(_host.Button("_controlsMenu", "_replayBackRectangle"));
        Assert.True(_host.Field<int>("_activeReplayFrame") < replayed);

        // The replay offers the free-flight camera after the fixed external one.
        for (var i = 0; i < 3; i++)
        {
            _host.Tap(_host.Button("_controlsMenu", "_changeCameraRectangle"));
        }
        Assert.Equal(CameraMode.FreeFlight, Read(() => Camera.Mode));

        _host.Tap(_host.Button("_controlsMenu", "_pauseRectangle"));
        // The frame count at the resume tap bounds how far the live flight can have moved since.
        var resumeTapped = _host.Frames;
        _host.Tap(_host.Button("_pauseMenu", "_resumeRectangle"));
        Assert.Equal(GameState.Running, State);
        // Resuming switches to the spot camera, not the free-flight mode picked during the replay.
        Assert.Equal(CameraMode.Spot, Read(() => Camera.Mode));
        // The flight goes on from where it was paused, not from where the replay got to.
        var (resumed, frames) = Read(() => (Lander.State.Position, _host.Frames));
        // The lander may have moved from the paused position by at most the paused speed × 0.017
        // per frame since the resume tap; a jump to the replay's position would break that bound.
        Assert.InRange(Vector3.Distance(live.Position, resumed), 0, live.Velocity.Length() * 0.017f * (frames - resumeTapped));

        ExitFlight();
    }
}
