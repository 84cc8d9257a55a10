using UnityEngine;

public class WaveController : MonoBehaviour
{
    public int rtLen = 1024;

    public RenderTexture[] rts;
    public Camera rtCam;

    public Material[] rtLoopsMats;

    private RenderTexture rt;

    // Use this for initialization
    void Start()
    {
        foreach (var r in rts)
        {
            // Release frees the GPU memory. Unity recreates the texture when it is next drawn
            // into.
            r.Release();
        }
    }

    // Update is called once per frame
    void Update()
    {
        RenderTexture source;
        RenderTexture target;
        // Ping-pong: the camera draws into one texture while the loop materials read the other. No
        // texture is read and written in the same frame. rts needs at least two entries.
        if (Time.frameCount % 2 == 0)
        {
            source = this.rts[0];
            target = this.rts[1];
        }
        else
        {
            source = this.rts[1];
            target = this.rts[0];
        }

        rtCam.targetTexture = target;

        foreach (var m in rtLoopsMats)
        {
            m.mainTexture = source; //At this time this material becomes the texture that was drawn 2 frames ago. Toggles between 0 and 1
        }

        if (Input.GetKeyDown(KeyCode.J))
        {
            this.AddPulse(3);
        }
    }

    void AddPulse(int height)
    {

    }
}
