// The start: does Unity's part. It builds the launcher scene in code, then runs the stand-in engine's
// frames until the launcher quits. The first argument, when given, is the web service's address.
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class LauncherScene
{
    public static LauncherManagerBehaviour Build()
    {
        LauncherManagerBehaviour launcher = new GameObject("Launcher").AddComponent<LauncherManagerBehaviour>();
        launcher.Preloader = new GameObject("Preloader").AddComponent<PreloaderBehaviour>();
        launcher.Preloader.Cursor = new GameObject("Cursor").AddComponent<RectTransform>();
        launcher.Preloader.ProgressText = new GameObject("ProgressText").AddComponent<Text>();
        launcher.Preloader.ExtraText = new GameObject("ExtraText").AddComponent<Text>();
        launcher.IntroVideo = new GameObject("IntroVideo").AddComponent<VideoPlayer>();
        launcher.MainCanvas = new GameObject("MainCanvas").AddComponent<Canvas>();
        launcher.FullScreenLauncherBlocker = new GameObject("FullScreenLauncherBlocker");
        launcher.FullScreenLauncherBlocker.AddComponent<Text>();
        TranslateBehaviour message = launcher.FullScreenLauncherBlocker.AddComponent<TranslateBehaviour>();
        message.Eng = "A newer launcher is needed.|||Press to update.";
        message.Fr = "Une version plus récente du lanceur est nécessaire.|||Appuyez pour mettre à jour.";
        message.De = "Ein neuerer Launcher wird benötigt.|||Zum Aktualisieren drücken.";
        message.Jp = "新しいランチャーが必要です。|||押して更新してください。";
        return launcher;
    }

    public static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            LauncherManagerBehaviour.DesktopWebServiceUrl = args[0];
        }
        LauncherManagerBehaviour launcher = Build();
        launcher.FullScreenLauncherBlocker.AddComponent<UpdateButton>().Launcher = launcher;
        Engine.Run();
    }
}

/// <summary>
/// The blocker's update button: while the blocker is shown, a line typed on standard input is the click.
/// </summary>
public class UpdateButton : MonoBehaviour
{
    public LauncherManagerBehaviour Launcher;
    Task<string> line = Task.Run(Console.ReadLine);

    void Update()
    {
        if (line.IsCompleted && line.Result != null)
        {
            Launcher.OnLauncherUpdateClick();
        }
    }
}
