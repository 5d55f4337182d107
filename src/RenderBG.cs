/*
 * Renders a target from camera positions spaced evenly on a circle around it, posing its Animator
 * one frame at a time and saving each render as a PNG under RenderOut. Start reads the
 * AnimationBam preset to set the direction count, the direction range, the file suffix and the
 * clip list, then builds the camera positions. Each Update poses the current clip at its
 * normalized time and moves the camera to the current direction, and OnPostRender captures that
 * render and advances the frame. Update appends a sequence line each time a clip finishes a
 * direction. After every clip has covered every direction in the range, it writes a text file that
 * joins the frame list and the sequence list.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Selects the preset that Start's switch applies.
/// </summary>
public enum AnimationBam
{
    AnkhegGeneric1,
    AnkhegGeneric2,
    AnkhegGeneric3,
    CharacterGeneric1,
    CharacterGeneric2,
    CharacterGeneric3,
    CharacterCast,
    CharacterAttack1,
    CharacterAttack2,
    CharacterAttack3,
    CharacterAttack4,
    CharacterAttack5,
    CharacterAttack6,
    CharacterAttack7,
    CharacterAttack8,
    CharacterAttack9,
    CharacterBow,
    CharacterXBow,
    CharacterSling,
    IWDAttack1,
    IWDAttack2,
    IWDAttack3,
    IWDAttack4,
    IWDAwake,
    IWDCast,
    IWDConjure,
    IWDDamage,
    IWDDie,
    IWDHeadTurn,
    IWDReady,
    IWDSleep,
    IWDTwitch,
    IWDWalk
}
    
public class RenderBG : MonoBehaviour
{
    public GameObject viewCamera;
    /// <summary>
    /// Its Animator is posed on every Update, and the camera looks at its transform.
    /// </summary>
    public GameObject target;

    /// <summary>
    /// When true, Start renders the directions from the preset's endPosition up to numPositions
    /// instead of from 0, and appends E to the file suffix.
    /// </summary>
    public bool Mirrored = false;
    public AnimationBam AnimationBam;
    /// <summary>
    /// Prefix of the output file name, with bamdExtension after it; for example, hero with suffix
    /// G1 writes heroG1.bamd.
    /// </summary>
    public string BamName;

    public Shader RenderShader;

    /// <summary>
    /// Camera position for each direction index, built once in Start.
    /// </summary>
    private Vector3[] positions;

    /// <summary>
    /// Number of renders to ignore before capturing; a skipped render neither captures nor steps
    /// the frame.
    /// </summary>
    private int skipFrames = 0;

    /// <summary>
    /// Clips rendered in array order; each one covers every direction in the range before the next
    /// begins.
    /// </summary>
    private AnimationInfo[] Animations;

    private int currentAnimation = 0;

    /// <summary>
    /// Direction being rendered, kept in [startPosition, endPosition); endPosition is exclusive.
    /// </summary>
    private int currentPosition = 0;

    private int startPosition = 0;
    private int endPosition = 0;
    /// <summary>
    /// Total direction count; the output always holds this many sequence lines per clip,
    /// placeholders included.
    /// </summary>
    private int numPositions = 0;

    private bool takeScreenshots = true;

    /// <summary>
    /// One buffer reused for every capture; RGB24 stores no alpha channel.
    /// </summary>
    private Texture2D screenShot;
    /// <summary>
    /// One frame line per captured image, in capture order.
    /// </summary>
    private string bamdFrames;
    /// <summary>
    /// Id of the next captured image, counted across all clips and directions; sequence lines are
    /// derived back from it.
    /// </summary>
    private int frameCounter = 0;
    /// <summary>
    /// Sequence lines, one per direction per clip; directions outside the range get a single-frame
    /// placeholder.
    /// </summary>
    private string bamdSequences;
    private string bamdExtension;

    public int resWidth = 512;
    public int resHeight = 512;

    /// <summary>
    /// Start fails at the Animations lookup below unless a switch case has filled Animations.
    /// </summary>
    void Start()
    {
        
        // Full circle in degrees, split evenly among the directions.
        float MaxRotation = 360.0f;

        // Each case sets the direction count and the exclusive end of the range. For
        // AnkhegGeneric3, directions 0 to 4 of 8 are rendered unless Mirrored is set.
        switch(AnimationBam)
        {
            case AnimationBam.AnkhegGeneric1:
                numPositions = 9;
                currentPosition = startPosition = 0;
                endPosition = 9;
                bamdExtension = "G1";
                Animations = new AnimationInfo[]{
                    new AnimationInfo("walk", 10),
                    new AnimationInfo("die1", 30),
                    new AnimationInfo("die2", 30),
                    new AnimationInfo("ready2", 50)
                };
                break;
            case AnimationBam.AnkhegGeneric2:
                numPositions = 9;
                currentPosition = startPosition = 0;
                endPosition = 9;
                bamdExtension = "G2";
                Animations = new AnimationInfo[]{
                    new AnimationInfo("ready1", 50),
                    new AnimationInfo("emerge", 12),
                    new AnimationInfo("hide", 65)
                };
                break;
            case AnimationBam.AnkhegGeneric3:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "G3";
                Animations = new AnimationInfo[]{
                    new AnimationInfo("attack1", 20),
                    new AnimationInfo("attack2", 20)
                };
                break;
            case AnimationBam.CharacterGeneric1:
                numPositions = 9;
                currentPosition = startPosition = 0;
                endPosition = 9;
                bamdExtension = "G1";
                Animations = new AnimationInfo[]{
                    new AnimationInfo("walk", 10),
                    new AnimationInfo("ready_1h", 12),
                    new AnimationInfo("head_turn1", 65),
                    new AnimationInfo("ready_2h", 26),
                    new AnimationInfo("damage", 9),
                    new AnimationInfo("die", 19),
                    new AnimationInfo("twitch", 6),
                    new AnimationInfo("head_turn2", 38),
                    new AnimationInfo("head_turn3", 46),
                    new AnimationInfo("awake", 15),
                    new AnimationInfo("sleep", 15)
                };
                break;
            case AnimationBam.CharacterAttack1:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 8;
                bamdExtension = "A1";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_1h_slash", 15)};
                break;
            case AnimationBam.CharacterAttack2:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A2";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_2h_slash", 15)};
                break;
            case AnimationBam.CharacterAttack3:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A3";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_1h_backslash", 15)};
                break;
            case AnimationBam.CharacterAttack4:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 8;
                bamdExtension = "A4";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_2h_backslash", 15)};
                break;
            case AnimationBam.CharacterAttack5:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 8;
                bamdExtension = "A5";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_1h_jab", 15)};
                break;
            case AnimationBam.CharacterAttack6:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A6";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_2h_jab", 15)};
                break;
            case AnimationBam.CharacterAttack7:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A7";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_bh_slash", 15)};
                break;
            case AnimationBam.CharacterAttack8:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A8";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_bh_backslash", 15)};
                break;
            case AnimationBam.CharacterAttack9:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A9";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_bh_jab", 15)};
                break;
            case AnimationBam.CharacterBow:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "SA";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_bow", 15)};
                break;
            case AnimationBam.CharacterXBow:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "SX";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_xbow", 15)};
                break;
            case AnimationBam.CharacterSling:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "SS";
                Animations = new AnimationInfo[]{new AnimationInfo("attack_sling", 15)};
                break;
            case AnimationBam.IWDAttack1:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A1";
                Animations = new AnimationInfo[]{new AnimationInfo("attack1", 30)};
                break;
            case AnimationBam.IWDAttack2:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A2";
                Animations = new AnimationInfo[]{new AnimationInfo("attack2", 30)};
                break;
            case AnimationBam.IWDAttack3:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A3";
                Animations = new AnimationInfo[]{new AnimationInfo("attack3", 30)};
                break;
            case AnimationBam.IWDAttack4:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "A4";
                Animations = new AnimationInfo[]{new AnimationInfo("attack4", 30)};
                break;
            case AnimationBam.IWDAwake:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "AW";
                Animations = new AnimationInfo[]{new AnimationInfo("awake", 30)};
                break;
            case AnimationBam.IWDCast:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "CA";
                Animations = new AnimationInfo[]{new AnimationInfo("cast", 30)};
                break;
            case AnimationBam.IWDConjure:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "SP";
                Animations = new AnimationInfo[]{new AnimationInfo("conjure", 30)};
                break;
            case AnimationBam.IWDDamage:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "GH";
                Animations = new AnimationInfo[]{new AnimationInfo("damage", 30)};
                break;
            case AnimationBam.IWDDie:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "DE";
                Animations = new AnimationInfo[]{new AnimationInfo("die", 30)};
                break;
            case AnimationBam.IWDHeadTurn:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "SD";
                Animations = new AnimationInfo[]{new AnimationInfo("head_turn", 30)};
                break;
            case AnimationBam.IWDReady:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "SC";
                Animations = new AnimationInfo[]{new AnimationInfo("ready", 30)};
                break;
            case AnimationBam.IWDSleep:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "SL";
                Animations = new AnimationInfo[]{new AnimationInfo("sleep", 30)};
                break;
            case AnimationBam.IWDTwitch:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "TW";
                Animations = new AnimationInfo[]{new AnimationInfo("twitch", 30)};
                break;
            case AnimationBam.IWDWalk:
                numPositions = 8;
                currentPosition = startPosition = 0;
                endPosition = 5;
                bamdExtension = "WK";
                Animations = new AnimationInfo[]{new AnimationInfo("walk", 30)};
                break;
        }

        // Mirroring turns the range into the rest of the circle. For AnkhegGeneric3, the range 0
        // to 5 becomes 5 to 8, so directions 5, 6 and 7 are rendered.
        if(Mirrored)
        {
            bamdExtension += "E";
            currentPosition = startPosition = endPosition;
            endPosition = numPositions;
        }

        // Direction i lies at -i/numPositions of a full turn, on a circle of radius 5 at height 5.
        // With 8 directions, i = 1 gives -45 degrees, which is about (-3.54, 5, 3.54).
        positions = new Vector3[numPositions];
        for(int i = 0; i < positions.Length; i++)
        {
            float slice = (-1 * i / (float)numPositions) * MaxRotation;
            
            float x = 5 * Mathf.Sin(slice * Mathf.PI / 180);
            float y = 5f;
            float z = 5 * Mathf.Cos(slice * Mathf.PI / 180);

            positions[i] = new Vector3(x, y, z);
        }
        // Rendering always begins with the first clip at frame 0.
        takeScreenshots = true;
        currentAnimation = 0;

        AnimationInfo a = Animations[currentAnimation];

        Animator anim = target.GetComponent<Animator>();
        // Speed 0 stops the Animator advancing on its own, so the pose changes only through Play
        // with an explicit normalized time.
        anim.speed = 0;
        anim.Play(a.Name, -1, a.Progress());

        screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);

        // The first render after Start is thrown away; capturing starts on the next one.
        skipFrames = 1;

        // Placeholder lines for the directions below the range keep the first clip's sequence
        // lines aligned with direction indices. A mirrored range starting at 5 adds five lines.
        if (startPosition > 0)
        {
            for(int i = 0; i < startPosition; i++)
            {
                bamdSequences += "sequence f00000\n";
            }
        }
    }

    /// <summary>
    /// Builds the output path two levels above the data folder. For example, walk, 3 and 7 give
    /// RenderOut/anim_walk_dir_3_frame_00007.png. File.WriteAllBytes does not create missing
    /// directories, so RenderOut must exist.
    /// </summary>
    public static string ScreenShotName(string animation, int camera, int frame)
    {
        return string.Format("{0}/../../RenderOut/anim_{1}_dir_{2}_frame_{3:D5}.png",
                            Application.dataPath,
                            animation, camera,
                            frame);
    }

    /// <summary>
    /// Runs before each render: it records finished directions, advances the direction and clip,
    /// and places the camera for the render that OnPostRender captures.
    /// </summary>
    void Update()
    {
        
        // After the last clip is done, nothing is posed or moved again, and OnPostRender also
        // stops.
        if(currentAnimation >= Animations.Length){return;}
        AnimationInfo a = Animations[currentAnimation];
        Animator anim = target.GetComponent<Animator>();
        anim.Play(a.Name, -1, a.Progress());
        // CurrentFrame reaches FrameCount only after OnPostRender has captured the last frame, so
        // times 0 through (N-1)/N are rendered and time 1.0 is not.
        if(a.IsComplete())
        {

            bamdSequences += "sequence ";
            for(int i = 0; i < a.CurrentFrame; i++)
            {
                // Each captured frame advanced frameCounter and CurrentFrame together, so the
                // clip's last CurrentFrame images end just below frameCounter. With frameCounter
                // 30 and a 15-frame clip, this writes f00015 to f00029.
                bamdSequences += string.Format("f{0:D5} ", frameCounter - a.CurrentFrame + i);
            }
            bamdSequences += "\n";
            Debug.Log(string.Format("Current POsition: {0}", currentPosition));
            currentPosition += 1;
            a.Reset();
        }
        // The last direction in the range is done, so the next clip begins.
        if(currentPosition == endPosition)
        {
            if(currentAnimation < Animations.Length)
            {
                currentAnimation += 1;
            }
            // These lines are the next clip's leading placeholders; the final clip gets none.
            if (startPosition > 0 && currentAnimation != Animations.Length)
            {
                for(int i = 0; i < startPosition; i++)
                {
                    bamdSequences += "sequence f00000\n";
                }
            }
            // These are the current clip's trailing placeholders. All placeholder lines are
            // identical, so writing them after the next clip's leading ones gives the same text.
            // For 5 rendered directions of 8, three lines are added.
            if(endPosition < numPositions)
            {
                for(int i = endPosition; i < numPositions; i++)
                {
                    bamdSequences += "sequence f00000\n";
                }
            }
            // The file is written once, after the last clip's final direction, and holds the frame
            // lines, a blank line, then the sequence lines.
            if(currentAnimation == Animations.Length)
            {
                string fileText = bamdFrames + "\n\n" + bamdSequences;
                string filePath = string.Format("{0}/../../RenderOut/{1}{2}.bamd", 
                    Application.dataPath, 
                    BamName,
                    bamdExtension);
                File.WriteAllText(filePath, fileText);
                Debug.Log("Output bamd");
            }
            // The range restarts even after the last clip, which keeps the positions lookup below
            // within the array.
            currentPosition = startPosition;
        }

        // Completing a direction resets the frame and may start the next animation, so the pose
        // is played again for the frame that the next render captures.
        if(currentAnimation < Animations.Length)
        {
            anim.Play(Animations[currentAnimation].Name, -1, Animations[currentAnimation].Progress());
        }

        // The camera is moved every Update, always before the render it belongs to.
        GetComponent<Camera>().transform.position = positions[currentPosition];
        GetComponent<Camera>().transform.LookAt(target.transform);
    }

    /// <summary>
    /// Unity calls this after the camera on this object renders, so the pose and camera position
    /// set in Update are what gets captured.
    /// </summary>
    void OnPostRender()
    {
        if(currentAnimation >= Animations.Length){return;}
        // A skipped render returns before Step, so frame 0 is captured on the next render.
        if(skipFrames > 0){skipFrames -= 1; return;}
        AnimationInfo a = Animations[currentAnimation];
        // Only takeScreenshots decides here; the two other conditions already hold once the
        // returns above have passed.
        if(takeScreenshots && currentAnimation < Animations.Length && skipFrames == 0)
        {
            
            // Copies the rectangle starting at the bottom-left corner of the render just finished
            // into the buffer; Apply then commits the pixels before encoding.
            screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0, false);
            screenShot.Apply();
            byte[] bytes = screenShot.EncodeToPNG();
            string filename = ScreenShotName(a.Name, currentPosition, a.CurrentFrame);
            
            File.WriteAllBytes(filename, bytes);

            // The quoted name matches the file part of ScreenShotName, and the images are written
            // into the same RenderOut folder as the .bamd file. For example: frame f00000
            // "anim_walk_dir_0_frame_00000.png" 512 512.
            bamdFrames += string.Format("frame f{0:D5} \"anim_{1}_dir_{2}_frame_{3:D5}.png\" {4} {5}\n", 
                frameCounter,
                a.Name,
                currentPosition,
                a.CurrentFrame,
                resWidth,
                resHeight);
            
            frameCounter += 1;
        }

        // The frame steps after every render that was not skipped, captured or not; IsComplete
        // needs CurrentFrame to reach FrameCount.
        a.Step();
    }
}
