/// <summary>
/// Tracks one named clip's frame index against its frame count; Progress is the normalized time, so
/// frame 3 of 10 gives 0.3, and IsComplete reports reaching the count.
/// </summary>
public class AnimationInfo
{
    public string Name;
    public int FrameCount;
    public int CurrentFrame;

    public AnimationInfo(string name, int frameCount)
    {
        this.Name = name;
        this.FrameCount = frameCount;
    }

    public float Progress()
    {
        return CurrentFrame / (float)FrameCount;
    }

    public void Step()
    {
        CurrentFrame++;
    }

    public bool IsComplete()
    {
        return CurrentFrame >= FrameCount;
    }

    public void Reset()
    {
        CurrentFrame = 0;
    }
}
