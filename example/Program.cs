// The start: does Unity's part. It builds the scene, runs frames until the level stands, prints the
// view, then reads commands, one a line, until "quit" or the end of input.
using System;
using System.Linq;
using UnityEngine;
using Weltelio;

Scene scene = Scene.Build(args.Length > 0 && args[0] == "pyramid");
scene.Start();
Show();
for (string line; (line = Console.ReadLine()) != null;)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    if (words[0] == "quit")
    {
        break;
    }
    if (words[0] == "frames" && words.Length == 2 && int.TryParse(words[1], out int frames))
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.RunFrame();
        }
    }
    else if (words[0] == "tap" && words.Length == 3 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y))
    {
        scene.Tap(x, y);
    }
    else if (words[0] == "drag" && words.Length == 2 && float.TryParse(words[1], out float dx))
    {
        scene.Drag(dx);
    }
    else if (words[0] == "click" && words.Length == 2 && new[] { "start", "vibration", "reward", "cancel" }.Contains(words[1]))
    {
        if (!scene.Click(words[1]))
        {
            Console.WriteLine($"the {words[1]} button is not shown");
        }
    }
    else if (words[0] == "show")
    {
        Show();
    }
    else
    {
        Console.WriteLine($"unknown command: {line.Trim()} (frames N, tap X Y, drag DX, click start|vibration|reward|cancel, show, quit)");
    }
}

// The renderer's stand-in: what a player would see.
void Show()
{
    string Shown(GameObject obj) => obj.activeInHierarchy ? "shown" : "hidden";
    Ball ball = Scene.Get<Ball>(scene.Thrower, "_nextBall");
    string waiting = ball == null ? "none" : Scene.Get<bool>(ball, "_isBomb") ? "bomb"
        : ColourName(Scene.Get<MeshRenderer>(ball, "_meshRenderer").material.color);
    Console.WriteLine($"step {scene.Steps.Step + 1} of {scene.LevelType.Steps}, balls {scene.BallCount.text} ({Shown(scene.BallCount.gameObject)}), waiting ball: {waiting}");
    Console.WriteLine($"prompt {Shown(scene.Prompt.gameObject)}, wait {Shown(scene.Wait.gameObject)} (fill {scene.WaitFill.fillAmount:F2}), " +
        $"game over {Shown(scene.GameOver.gameObject)} (\"{scene.GameOverText.text}\", fill {scene.GameOverFill.fillAmount:F2}), " +
        $"level complete {Shown(scene.LevelComplete.gameObject)}");
    Console.WriteLine($"vibration toggle {(scene.VibrationToggle.isOn ? "on" : "off")}, Vibration.IsEnabled {Vibration.IsEnabled}; " +
        $"skybox {RenderSettings.skybox?.name}, fog {RenderSettings.fogColor}; aim marker at {scene.AimMarker.transform.position}");
    foreach (Figure figure in scene.AllFigures().OrderByDescending(figure => figure.transform.position.y))
    {
        bool front = scene.InFront(figure, out Vector3 point);
        Console.WriteLine($"  figure {figure.MeshRenderer.material.name,-5} {(figure.State ? "active" : "off"),-6} " +
            $"row {figure.transform.position.y:F0} at {point.x:F0} {point.y:F0} {(front ? "front" : "behind")}");
    }
}

string ColourName(Color color) => scene.LevelType.Colors.FirstOrDefault(material => material.color == color)?.name ?? color.ToString();
