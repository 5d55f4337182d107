using System;
using System.IO;
using UnityEngine;

// Plays the Unity editor's part: puts RenderBG on a camera aimed at a target with an Animator,
// sets the preset as the Inspector would, presses Play and runs frames until the .bamd is written.
public static class Program
{
    public static int Main(string[] args)
    {
        bool mirrored = args.Length == 3 && args[2] == "--mirrored";
        if (args.Length < 2 || args.Length > 3 || (args.Length == 3 && !mirrored)
            || Array.IndexOf(Enum.GetNames(typeof(AnimationBam)), args[0]) < 0)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <AnimationBam preset> <BamName> [--mirrored]");
            return 2;
        }

        // RenderBG writes to Application.dataPath + "/../../RenderOut", so Assets sits two levels
        // below the folder this is started from.
        string outDir = Path.Combine(Directory.GetCurrentDirectory(), "RenderOut");
        Application.dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Project", "Assets");
        Directory.CreateDirectory(outDir);

        GameObject target = new GameObject();
        target.AddComponent<Animator>();
        GameObject camera = new GameObject();
        camera.AddComponent<Camera>();
        RenderBG render = camera.AddComponent<RenderBG>();
        render.target = target;
        render.AnimationBam = (AnimationBam)Enum.Parse(typeof(AnimationBam), args[0]);
        render.BamName = args[1];
        render.Mirrored = mirrored;

        DateTime started = DateTime.UtcNow;
        camera.SendMessage("Start");
        string bamd = null;
        while (bamd == null)
        {
            camera.SendMessage("Update");
            camera.SendMessage("OnPostRender");
            foreach (string file in Directory.GetFiles(outDir, args[1] + "*.bamd"))
            {
                if (File.GetLastWriteTimeUtc(file) >= started)
                {
                    bamd = file;
                }
            }
        }
        Console.WriteLine(string.Format("Frames and {0} are in {1}", Path.GetFileName(bamd), outDir));
        return 0;
    }
}
