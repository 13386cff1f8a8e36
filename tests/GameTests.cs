/*
 * Drives the game through a built scene and the engine's frame loop, then checks what each player
 * action leaves behind in figures, balls, camera and panels. Every test starts with the engine
 * cleared, builds a scene with Load or Started, acts through clicks, taps, drags or direct calls
 * such as Burst, and advances time with Frames. Private fields are read and written by name
 * through Scene.Get and Scene.Set, so renaming one of those fields breaks the tests at run time,
 * not at compile time. The helpers Front and Throw find a figure the camera can see and carry a
 * thrown ball until it is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Weltelio;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job, through the example's scene and the stand-in's frames, then the rules the jobs
/// rest on. The engine is static state: each test starts from an empty scene.
/// </summary>
public class GameTests
{
    public GameTests()
    {
        // xUnit makes a new instance for each test, so this clear runs before every test and each
        // one starts from an empty scene.
        Engine.Clear();
    }

    /// <summary>
    /// The bomb count and start ball count are written into private fields after Build and before
    /// Start, so Start already uses them.
    /// </summary>
    private static Scene Load(bool pyramid = false, int bombs = 0, int balls = 8)
    {
        Scene s = Scene.Build(pyramid);
        Scene.Set(s.Steps, ("_countBombInStep", bombs));
        Scene.Set(s.Level, ("_startBallCount", balls));
        s.Start();
        return s;
    }

    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame();
        }
    }

    private static Scene Started(int bombs = 0, int balls = 8)
    {
        Scene s = Load(bombs: bombs, balls: balls);
        // Thirty frames are enough for the camera move that the tap starts; the start test checks
        // that IsMovedCamera is false by then.
        Assert.True(s.Click("start"));
        Frames(30);
        return s;
    }

    private static Ball Waiting(Scene s) => Scene.Get<Ball>(s.Thrower, "_nextBall");

    private static Color BallColor(Ball ball) => Scene.Get<MeshRenderer>(ball, "_meshRenderer").material.color;

    private static Material LevelColor(Scene s, Func<Color, bool> match) => s.LevelType.Colors.First(m => match(m.color));

    /// <summary>
    /// Rows are found by rounding the figure's height, so rows 0, 1 and 2 are the bottom, middle
    /// and top bands of the three-band tower.
    /// </summary>
    private static List<Figure> Row(Scene s, int row) => s.AllFigures().Where(f => Mathf.Round(f.transform.position.y) == row).ToList();

    /// <summary>The nearest active figure that a tap reaches, turning the camera until there is one.</summary>
    private static Figure Front(Scene s)
    {
        // Each failed search drags the camera 100 units round the tower; after 16 attempts without
        // a visible active figure the helper gives up with an exception.
        for (int i = 0; i < 16; i++)
        {
            Figure figure = s.AllFigures().Where(f => f.State && s.InFront(f, out _))
                .OrderBy(f => s.Camera.WorldToScreenPoint(f.transform.position).z).FirstOrDefault();
            if (figure != null)
            {
                return figure;
            }
            s.Drag(100);
        }
        throw new InvalidOperationException("no figure in front");
    }

    /// <summary>Taps the figure on screen and runs frames until the thrown ball is gone.</summary>
    private static void Throw(Scene s, Figure figure)
    {
        s.InFront(figure, out Vector3 point);
        s.Tap(point.x, point.y);
        Ball thrown = Scene.Get<List<Ball>>(s.Thrower, "_listActiveBalls").Last();
        // A destroyed ball compares equal to null, so the loop stops as soon as the ball is gone,
        // or after 300 frames.
        for (int i = 0; i < 300 && thrown != null; i++)
        {
            Engine.RunFrame();
        }
        Assert.True(thrown == null);
    }

    [Fact]
    public void LevelStart_BuildsTowerAimsAtLastBandAndWaitsForTap()
    {
        Scene s = Load();

        List<Figure> figures = s.AllFigures();
        // Six figures in each of three rows gives 18.
        Assert.Equal(18, figures.Count);
        Assert.All(new[] { 0, 1, 2 }, row => Assert.Equal(6, Row(s, row).Count));
        Assert.All(figures, f => Assert.True(f.State && s.LevelType.Colors.Any(m => m.color == f.MeshRenderer.material.color)));
        // Ring radius for 6 figures: 6 * .5 / pi * 2 + 1.5, about 1.910 + 1.5 = 3.410; the
        // destroyer collider is 3 smaller, about 0.410.
        float ring = 6 * .5f / Mathf.PI * 2 + 1.5f;
        Assert.Equal(ring, s.Platform.localScale.x, 3);
        Assert.Equal(ring - 3, Scene.Get<Transform>(s.Tower, "_cylinderPlatformColliderDestroyerFigures").localScale.z, 3);
        // Before the tap the camera target sits at 1.75; each later band moves it one unit, to
        // 3.75 for the top band and 2.75 for the middle band.
        Assert.Equal(1.75f, s.CameraController.Target.position.y, 3);
        Assert.Equal("sky", RenderSettings.skybox.name);
        Assert.Equal(new Color(.6f, .7f, .9f), RenderSettings.fogColor);
        Assert.True(s.Prompt.gameObject.activeSelf);
        Assert.Equal("8", s.BallCount.text);
        Assert.False(s.BallCount.gameObject.activeSelf);
        Assert.True(Waiting(s) == null);
    }

    [Fact]
    public void TowerShapes_PyramidNarrowsUpwards_AutoGenerateBuildsWhenEnabled()
    {
        Scene pyramid = Load(pyramid: true);
        // The pyramid has one figure fewer in each row going up, 5, 4 and 3, and its rows get
        // closer to the vertical axis.
        Assert.Equal(new[] { 5, 4, 3 }, new[] { 0, 1, 2 }.Select(row => Row(pyramid, row).Count));
        float Radius(int row) => Vector3.Scale(Row(pyramid, row)[0].transform.position, new Vector3(1, 0, 1)).magnitude;
        Assert.True(Radius(2) < Radius(1) && Radius(1) < Radius(0));

        Engine.Clear();
        Scene s = Load();
        List<Figure> old = s.AllFigures();
        // Turning the tower off and on without auto generation must keep the same figures.
        s.Tower.gameObject.SetActive(false);
        s.Tower.gameObject.SetActive(true);
        Frames(1);
        Assert.Same(old[0], s.AllFigures()[0]);

        // With auto generation on, the same off and on cycle destroys the old figures and builds
        // 18 new ones, which the steps also count.
        Scene.Set(s.Tower, ("_autoGenerate", true));
        s.Tower.gameObject.SetActive(false);
        s.Tower.gameObject.SetActive(true);
        Frames(1);
        Assert.All(old, f => Assert.True(f == null));
        Assert.Equal(18, s.AllFigures().Count);
        Assert.Equal(18, s.Steps.FigureCount());
    }

    [Fact]
    public void TapToStart_MovesCameraUpActivatesTopBandAndPreparesBall()
    {
        Scene s = Load();
        Assert.True(s.Click("start"));
        Assert.False(s.Prompt.gameObject.activeSelf);
        Assert.True(s.Steps.IsMovedCamera);
        Assert.False(s.BallCount.gameObject.activeSelf);
        Ball ball = Waiting(s);
        Assert.Contains(s.AllFigures(), f => f.State && f.MeshRenderer.material.color == BallColor(ball));

        Frames(30);
        Assert.False(s.Steps.IsMovedCamera);
        Assert.Equal(3.75f, s.CameraController.Target.position.y, 3);
        Assert.True(s.BallCount.gameObject.activeSelf);
        Assert.All(Row(s, 2), f => Assert.True(f.State && f.MeshRenderer.material.color != s.Disable.color));
        // Only the top band is playable after the start; lower rows are inactive and show the
        // disable material.
        Assert.All(Row(s, 1).Concat(Row(s, 0)), f => Assert.True(!f.State && f.MeshRenderer.material.color == s.Disable.color));
        Assert.Equal(0, Vector3.Distance(ball.transform.position, Scene.Get<Transform>(s.Thrower, "_spawn").position), 3);
    }

    [Fact]
    public void Throw_BurstsFigureOfBallColourOnly_IgnoresMissesAndCameraMoves()
    {
        Scene s = Load();
        s.Click("start");
        Figure figure = Row(s, 2)[0];
        // This tap comes while the camera is still moving after the start, and the ball count
        // stays at 8, so no ball is thrown.
        s.Tap(540, 1500);
        Assert.Equal(8, s.Level.BallCount);

        Frames(30);
        // The point lies near the top edge of the 1920-pixel screen; the count stays at 8, so no
        // ball is thrown there either.
        s.Tap(540, 1900);
        Assert.Equal(8, s.Level.BallCount);

        figure = Front(s);
        // A figure given a colour other than the ball's costs a ball but stays active, and a next
        // ball is prepared.
        figure.SetMaterial(LevelColor(s, c => c != BallColor(Waiting(s))));
        Throw(s, figure);
        Assert.Equal(7, s.Level.BallCount);
        Assert.Equal("7", s.BallCount.text);
        Assert.True(figure != null && figure.State);
        Assert.True(Waiting(s) != null);

        figure.SetMaterial(LevelColor(s, c => c == BallColor(Waiting(s))));
        Throw(s, figure);
        Assert.Equal(6, s.Level.BallCount);
        Assert.True(figure == null);
    }

    [Fact]
    public void Bomb_BurstsActiveFiguresInItsRadiusAndShowsBlast()
    {
        Scene s = Started(bombs: 1);
        s.Thrower.SetHaveBusters(1);
        // Redraws the waiting ball until it is a bomb, up to 200 times, with one buster allowed.
        for (int i = 0; i < 200 && !Scene.Get<bool>(Waiting(s), "_isBomb"); i++)
        {
            s.Thrower.NextRandomBall();
        }
        int before = s.AllFigures().Count;
        Figure target = Front(s);
        Throw(s, target);

        BoomBombEffect blast = Object.FindObjectsOfType<BoomBombEffect>().Single();
        Assert.True(target == null);
        Assert.True(s.AllFigures().Count < before);
        // The blast's scale is 2.4, so a sphere of radius 1.2 covers it; no active figure may
        // remain inside that sphere.
        Assert.Equal(2.4f, blast.transform.localScale.x, 3);
        Assert.All(s.AllFigures().Where(f => f.State), f => Assert.True(Physics.OverlapSphere(blast.transform.position, 1.2f)
            .All(c => c.transform != f.transform)));
    }

    [Fact]
    public void Burst_FigureLeavesBeforeCallbacksShowsEffectAndIsDestroyed()
    {
        Scene s = Started();
        Figure figure = Row(s, 2)[0];
        bool leftFirst = false;
        // The callback records whether the figure was already marked as left and inactive when it
        // ran.
        figure.AddOnLeft(() => leftFirst = figure.IsLeft && !figure.State);
        int left = Scene.Get<int>(s.Steps, "_leftFigures");

        figure.Burst();
        Assert.True(leftFirst);
        Assert.Equal(left - 1, Scene.Get<int>(s.Steps, "_leftFigures"));
        BoomFigureEffect effect = Object.FindObjectsOfType<BoomFigureEffect>().Single();
        Assert.Equal(figure.transform.position.y, effect.transform.position.y);
        ParticleSystemRenderer renderer = effect.GetComponent<ParticleSystemRenderer>();
        Assert.Same(Scene.Get<MeshFilter>(figure, "_meshFilter").sharedMesh, renderer.mesh);
        // The burst effect copies the figure's mesh and colour into its particle renderer.
        Assert.Equal(figure.MeshRenderer.material.color, renderer.material.color);

        // The figure is destroyed one frame after the burst, leaving 17 counted figures.
        Frames(1);
        Assert.True(figure == null);
        Assert.Equal(17, s.Steps.FigureCount());
    }

    [Fact]
    public void Steps_AdvanceByTheFloorRule_LastStepCompletesLevel()
    {
        Scene s = Started();
        // A single burst in the top band moves play down one step and activates the middle row.
        Row(s, 2)[0].Burst();
        Frames(30);
        Assert.Equal(1, s.Steps.Step);
        Assert.Equal(2.75f, s.CameraController.Target.position.y, 3);
        Assert.All(Row(s, 1), f => Assert.True(f.State));

        Row(s, 2)[0].Burst();
        Frames(30);
        Assert.Equal(2, s.Steps.Step);
        Assert.All(Row(s, 0), f => Assert.True(f.State));

        // Last band: relative floor 1 must fall under 3/4 and floor 2 under half of floor 0's start.
        Row(s, 2).Skip(2).ToList().ForEach(f => f.Burst());
        Frames(2);
        Assert.False(s.LevelComplete.gameObject.activeSelf);
        // Bursting two of row 1 leaves 4, under three quarters of 6 (4.5), and with row 2 already
        // under half the level completes.
        Row(s, 1).Skip(4).ToList().ForEach(f => f.Burst());
        Frames(2);
        Assert.True(s.LevelComplete.gameObject.activeSelf);
        Assert.True(Waiting(s) == null);
    }

    [Fact]
    public void OutOfBalls_WaitThenGameOver_RewardAddsBalls_CancelRestarts()
    {
        // With one ball, a miss leaves none, which shows the wait panel and clears the waiting
        // ball.
        Scene s = Started(balls: 1);
        Figure figure = Front(s);
        figure.SetMaterial(LevelColor(s, c => c != BallColor(Waiting(s))));
        Throw(s, figure);
        Assert.True(s.Wait.gameObject.activeSelf);
        Assert.True(Waiting(s) == null);

        // After 60 frames of waiting the game over panel replaces the wait panel.
        Frames(60);
        Assert.False(s.Wait.gameObject.activeSelf);
        Assert.True(s.GameOver.gameObject.activeSelf);
        Assert.Equal("Watch a video for 3 more balls?", s.GameOverText.text);

        // The reward click sets the ball count to 3 and prepares a ball; the 400 frames check that
        // no restart follows.
        Assert.True(s.Click("reward"));
        Assert.False(s.GameOver.gameObject.activeSelf);
        Assert.Equal(3, s.Level.BallCount);
        Assert.True(Waiting(s) != null);
        Frames(400);
        Assert.False(s.Prompt.gameObject.activeSelf);

        // Taking 2 from 3 leaves 1 ball, so the next miss empties them again.
        GameLevelController.ChangeBallCount(-2);
        figure = Front(s);
        figure.SetMaterial(LevelColor(s, c => c != BallColor(Waiting(s))));
        Throw(s, figure);
        Frames(60);
        // Cancel restarts the level: the old figure is destroyed, all 18 figures are active again
        // and the count returns to the start value of 1.
        Assert.True(s.Click("cancel"));
        Frames(2);
        Assert.True(s.Prompt.gameObject.activeSelf);
        Assert.False(s.GameOver.gameObject.activeSelf);
        Assert.True(figure == null);
        Assert.Equal(18, s.AllFigures().Count(f => f.State));
        Assert.Equal(1, s.Level.BallCount);
    }

    [Fact]
    public void OutOfBalls_LevelCompletedDuringWait_StopsWaitAndShowsComplete()
    {
        Scene s = Started(balls: 1);
        Row(s, 2)[0].Burst();
        Frames(30);
        Row(s, 2)[0].Burst();
        Frames(30);
        Figure figure = Front(s);
        figure.SetMaterial(LevelColor(s, c => c != BallColor(Waiting(s))));
        Throw(s, figure);
        Assert.True(s.Wait.gameObject.activeSelf);

        // Bursts everything above height .5, which is rows 1 and 2, so the completion rule is met
        // while the wait runs.
        foreach (Figure each in s.AllFigures().Where(f => f.transform.position.y > .5f))
        {
            each.Burst();
        }
        Frames(120);
        Assert.False(s.Wait.gameObject.activeSelf);
        Assert.True(s.LevelComplete.gameObject.activeSelf);
        Assert.False(s.GameOver.gameObject.activeSelf);
    }

    [Fact]
    public void Drag_TurnsCameraRoundTower_ReleaseClickThrowsNothing()
    {
        Scene s = Started();
        s.InFront(Front(s), out Vector3 point);
        // The press lands on a visible figure, yet the drag that follows must not throw: the ball
        // count stays at 8.
        Engine.PressMouse(point);
        Vector3 before = s.Camera.transform.position;

        s.Drag(200);
        Vector3 after = s.Camera.transform.position;
        Assert.Equal(8, s.Level.BallCount);
        Assert.False(s.DragArea.IsDraging);
        Assert.Equal(before.y, after.y, 3);
        // The camera keeps its height and its distance from the vertical axis, so the drag orbits
        // it round the tower, moving it more than one unit.
        Assert.Equal(new Vector3(before.x, 0, before.z).magnitude, new Vector3(after.x, 0, after.z).magnitude, 3);
        Assert.True(Vector3.Distance(before, after) > 1);
    }

    [Fact]
    public void VibrationToggle_ShowsStoredSettingAndStoresItInverted()
    {
        // A stored 1 shows the toggle off, and each click stores the opposite of the enabled
        // state: enabled stores 0, disabled stores 1.
        PlayerPrefs.SetInt("VibrationState", 1);
        Scene s = Load();
        Assert.False(s.VibrationToggle.isOn);

        Assert.True(s.Click("vibration"));
        Assert.True(Vibration.IsEnabled);
        Assert.Equal(0, PlayerPrefs.GetInt("VibrationState"));
        s.Click("vibration");
        Assert.False(Vibration.IsEnabled);
        Assert.Equal(1, PlayerPrefs.GetInt("VibrationState"));
    }

    [Fact]
    public void Effects_DestroyThemselvesWhenParticlesStop_BombListenersFirst()
    {
        Scene s = Started();
        Row(s, 2)[0].Burst();
        BoomFigureEffect figureEffect = Object.FindObjectsOfType<BoomFigureEffect>().Single();
        BoomBombEffect bombEffect = Object.Instantiate(Scene.Get<BoomBombEffect>(
            Scene.Get<List<Ball>>(s.Thrower, "_ballBustersPrefabs")[0], "_boomBombEffectPrefab"));
        int calls = 0;
        // Adds 1 if the effect still exists when the listener runs and 100 if it is already
        // destroyed, so a total of 1 proves one call made before destruction.
        bombEffect.AddOnParticleSystemStopped(() => calls += bombEffect != null ? 1 : 100);

        // After 20 frames both effects still exist; after 40 both have destroyed themselves.
        Frames(20);
        Assert.True(figureEffect != null && bombEffect != null);
        Frames(20);
        Assert.True(figureEffect == null && bombEffect == null);
        Assert.Equal(1, calls);
    }

    private class Receiver : MonoBehaviour
    {
        public Transform Target;

        /// <summary>
        /// Private, so only a call made by name can reach it; the aim marker test uses it to see
        /// that the marker sent its transform.
        /// </summary>
        private void SetTarget(Transform target) => Target = target;
    }

    [Fact]
    public void AimMarker_MovesToClickedSurfaceAndSendsSetTarget()
    {
        Scene s = Started();
        Receiver receiver = new GameObject("Receiver").AddComponent<Receiver>();
        s.AimMarker.setTargetOn = receiver.gameObject;
        s.InFront(Front(s), out Vector3 point);

        s.Tap(point.x, point.y);
        Physics.Raycast(s.Camera.ScreenPointToRay(point), out RaycastHit hit);
        // The marker is placed 1.5 units out from the hit point along the surface normal.
        Assert.Equal(0, Vector3.Distance(hit.point + hit.normal * 1.5f, s.AimMarker.transform.position), 3);
        Assert.Same(s.AimMarker.transform, receiver.Target);

        Vector3 marker = s.AimMarker.transform.position;
        // A tap that hits nothing leaves the marker where it was.
        s.Tap(540, 1900);
        Assert.Equal(0, Vector3.Distance(marker, s.AimMarker.transform.position), 3);
    }

    [Fact]
    public void Prompt_TurnsToCameraAboutYAndScalesWithPlatform()
    {
        Scene s = Load();
        s.Drag(150);
        Frames(1);
        Transform prompt = s.Prompt.transform;
        Vector3 toCamera = s.Camera.transform.position - prompt.position;
        toCamera.y = 0;
        // The prompt faces the camera only about the vertical axis, so the camera direction is
        // flattened before comparing.
        Assert.Equal(0, Vector3.Distance(prompt.forward, toCamera.normalized), 3);
        // With the 3.410 ring from 6 figures, the prompt depth is 3.410 / 2 + .5, about 2.205.
        Assert.Equal(s.Platform.localScale.z / 2 + .5f, prompt.localScale.z, 3);
    }

    [Fact]
    public void FigureCollider_TakesTheFigureMesh()
    {
        Scene s = Load();
        Assert.All(s.AllFigures(), f => Assert.Same(Scene.Get<MeshFilter>(f, "_meshFilter").sharedMesh,
            f.GetComponent<MeshCollider>().sharedMesh));
    }

    [Fact]
    public void NextBall_DrawsOnlyColoursOfActiveFiguresAndOneBombPerBuster()
    {
        Scene s = Started();
        Material red = LevelColor(s, c => c.r == 1);
        // With every active figure red, any ball that is not a bomb must be red.
        s.AllFigures().Where(f => f.State).ToList().ForEach(f => f.SetMaterial(red));
        s.Thrower.SetHaveBusters(1);
        int bombs = 0;
        for (int i = 0; i < 60; i++)
        {
            s.Thrower.NextRandomBall();
            Frames(1);
            if (Scene.Get<bool>(Waiting(s), "_isBomb"))
            {
                bombs++;
            }
            else
            {
                Assert.Equal(red.color, BallColor(Waiting(s)));
            }
        }
        // Over 60 draws with one buster allowed, exactly one bomb appears.
        Assert.Equal(1, bombs);
    }

    [Theory]
    [InlineData(10, 45)]
    [InlineData(-20, 0)]
    [InlineData(-4, 22.5)]
    public void LaunchAngle_FollowsTargetHeightWithinClamp(float height, float angle)
    {
        // The angle method is private, so it is found and called through reflection on a new
        // controller.
        MethodInfo method = typeof(ThrowBallController).GetMethod("GetAngleFromSpawnPositionToTargetPoint",
            BindingFlags.Instance | BindingFlags.NonPublic);
        // The target is about 4.243 units away horizontally; a target 10 up expects 45 degrees,
        // one 20 down expects 0, and one 4 down expects 22.5.
        Assert.Equal(angle, (float)method.Invoke(new ThrowBallController(), new object[] { Vector3.zero, new Vector3(3, height, 3) }), 3);
    }
}
