using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Application.dataPath is static, so every test that renders stays in this one class, whose tests
// xunit runs one at a time.
public class RenderBGTests : IDisposable
{
    /// <summary>
    /// xunit makes a new instance for each test, so every test gets its own random folder.
    /// </summary>
    private string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private string outDir;

    public RenderBGTests()
    {
        this.outDir = Path.Combine(this.root, "RenderOut");
        Directory.CreateDirectory(this.outDir);
        // With Assets two levels under root, RenderBG's dataPath + "/../../RenderOut" lands on
        // outDir.
        Application.dataPath = Path.Combine(this.root, "Project", "Assets");
    }

    public void Dispose()
    {
        // Recursive, so the PNGs and .bamd written during the test go too.
        Directory.Delete(root, true);
    }

    // Set up as in the Inspector, then Play: the engine calls Start once.
    private static GameObject MakeCamera(AnimationBam preset, bool mirrored)
    {
        GameObject target = new GameObject();
        target.AddComponent<Animator>();
        GameObject camera = new GameObject();
        camera.AddComponent<Camera>();
        RenderBG render = camera.AddComponent<RenderBG>();
        render.target = target;
        render.AnimationBam = preset;
        render.BamName = "T";
        render.Mirrored = mirrored;
        // A 4 by 4 capture keeps each PNG tiny, and it is why every expected frame line ends in "4
        // 4".
        render.resWidth = 4;
        render.resHeight = 4;
        camera.SendMessage("Start");
        return camera;
    }

    private static void Frame(GameObject camera)
    {
        camera.SendMessage("Update");
        camera.SendMessage("OnPostRender");
    }

    private string RenderAll(GameObject camera, string bamdName)
    {
        string path = Path.Combine(outDir, bamdName);
        // The cap of 1000 frames ends the loop if no .bamd ever appears; ReadAllText then throws
        // FileNotFoundException and fails the test.
        for (int i = 0; i < 1000 && !File.Exists(path); i++)
        {
            Frame(camera);
        }
        return File.ReadAllText(path);
    }

    private string[] Pngs()
    {
        // GetFiles gives no set order, so names are sorted ordinally to compare as a fixed list.
        return Directory.GetFiles(outDir, "*.png").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }

    /// <summary>
    /// Each id is followed by a space, so Sequence(30, 2) gives "sequence f00030 f00031 \n".
    /// </summary>
    private static string Sequence(int firstId, int count)
    {
        StringBuilder line = new StringBuilder("sequence ");
        for (int i = 0; i < count; i++)
        {
            line.Append(string.Format("f{0:D5} ", firstId + i));
        }
        return line.Append("\n").ToString();
    }

    [Fact]
    public void RenderSavesEveryFrameOfThePlainDirectionsFromTheCameraCircle()
    {
        GameObject camera = MakeCamera(AnimationBam.IWDWalk, false);
        Frame(camera);
        Vector3 first = camera.transform.position;
        // The first render after Start is skipped, so the 30 frames of direction 0 take 31.
        for (int i = 0; i < 31; i++)
        {
            Frame(camera);
        }
        Vector3 second = camera.transform.position;
        RenderAll(camera, "TWK.bamd");
        Frame(camera);

        // At angle 0 the camera sits on +Z, 5 up and 5 out, so x is 0.
        Assert.Equal(new float[] { 0f, 5f, 5f }, new float[] { first.x, first.y, first.z });
        // Direction 1 is 45 degrees round from +Z toward -X on the radius 5 circle.
        Assert.Equal(-3.5355f, second.x, 3);
        Assert.Equal(5f, second.y);
        Assert.Equal(3.5355f, second.z, 3);
        // The plain pass covers directions 0 to 4, 30 walk frames each, 150 names.
        string[] expected = Enumerable.Range(0, 5)
            .SelectMany(d => Enumerable.Range(0, 30).Select(f => string.Format("anim_walk_dir_{0}_frame_{1:D5}.png", d, f)))
            .ToArray();
        // Frames after the .bamd is written save nothing more.
        Assert.Equal(expected, Pngs());
    }

    [Fact]
    public void EveryCaptureShowsThePoseOfItsAnimationAndFrame()
    {
        GameObject camera = MakeCamera(AnimationBam.AnkhegGeneric3, false);
        Animator anim = camera.GetComponent<RenderBG>().target.GetComponent<Animator>();
        HashSet<string> seen = new HashSet<string>();
        for (int i = 0; i < 1000 && !File.Exists(Path.Combine(outDir, "TG3.bamd")); i++)
        {
            camera.SendMessage("Update");
            // Both animations of the preset have 20 frames.
            string pose = string.Format("anim_{0}_frame_{1:D5}.png", anim.stateName, (int)Math.Round(anim.normalizedTime * 20));
            camera.SendMessage("OnPostRender");
            // HashSet.Add is true only for unseen names, so only PNGs new since the last frame are
            // checked.
            foreach (string png in Pngs().Where(seen.Add))
            {
                Assert.Equal(pose, Regex.Replace(png, "_dir_[0-9]+", ""));
            }
        }
        // 2 animations times 20 frames times 5 directions.
        Assert.Equal(200, seen.Count);
    }

    [Fact]
    public void BamdListsTheFramesThenOneSequencePerDirection()
    {
        string text = RenderAll(MakeCamera(AnimationBam.IWDWalk, false), "TWK.bamd");

        StringBuilder frames = new StringBuilder();
        StringBuilder sequences = new StringBuilder();
        for (int d = 0; d < 5; d++)
        {
            for (int f = 0; f < 30; f++)
            {
                // Frame ids run on across directions, d * 30 + f, so direction 2 frame 4 is
                // f00064.
                frames.Append(string.Format("frame f{0:D5} \"anim_walk_dir_{1}_frame_{2:D5}.png\" 4 4\n", d * 30 + f, d, f));
            }
            sequences.Append(Sequence(d * 30, 30));
        }
        // Directions 5 to 7 are left to the mirrored pass, so the plain .bamd gives them one-frame
        // placeholder sequences, making 8 per animation.
        sequences.Append("sequence f00000\nsequence f00000\nsequence f00000\n");
        Assert.Equal(frames + "\n\n" + sequences, text);
    }

    [Fact]
    public void MirroredRendersOnlyTheDirectionsThePlainPassLeftOut()
    {
        string text = RenderAll(MakeCamera(AnimationBam.AnkhegGeneric3, true), "TG3E.bamd");

        // For each of the two animations, directions 0 to 4 get placeholders and directions 5 to 7
        // get 20 frames each, so ids run 0, 20, 40, then 60, 80, 100.
        string placeholders = string.Concat(Enumerable.Repeat("sequence f00000\n", 5));
        string sequences = placeholders + Sequence(0, 20) + Sequence(20, 20) + Sequence(40, 20)
            + placeholders + Sequence(60, 20) + Sequence(80, 20) + Sequence(100, 20);
        Assert.EndsWith("\n\n" + sequences, text);
        Assert.StartsWith("frame f00000 \"anim_attack1_dir_5_frame_00000.png\" 4 4\n", text);
        Assert.Contains("frame f00119 \"anim_attack2_dir_7_frame_00019.png\" 4 4\n", text);
        // 3 directions times 2 animations times 20 frames.
        Assert.Equal(120, Pngs().Length);
        Assert.All(Pngs(), n => Assert.Matches("_dir_[567]_", n));
    }
}

public class AnimationInfoTests
{
    [Fact]
    public void StepsGiveTheNormalizedTimeUntilComplete()
    {
        AnimationInfo info = new AnimationInfo("walk", 10);
        for (int i = 0; i < 5; i++)
        {
            info.Step();
        }
        // 5 steps of 10 frames give 5 / 10 = 0.5.
        Assert.Equal(0.5f, info.Progress());
        Assert.False(info.IsComplete());
        for (int i = 0; i < 5; i++)
        {
            info.Step();
        }
        Assert.True(info.IsComplete());
        // A Step past the last frame leaves the animation complete.
        info.Step();
        Assert.True(info.IsComplete());
        // Reset brings the count back to 0, so the same AnimationInfo can run again.
        info.Reset();
        Assert.Equal(0f, info.Progress());
        Assert.False(info.IsComplete());
    }
}
