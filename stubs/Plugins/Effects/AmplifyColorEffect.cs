// Stand-in for Amplify Color's AmplifyColorEffect (global namespace): the colour-grading LUTs and the timed blend between them.
using System;
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
    public float BlendAmount;
    public Texture LutTexture;
    public Texture LutBlendTexture;

    private float blendTime, blendElapsed;
    private Action onFinishBlend;
    private bool blending;

    public void BlendTo(Texture blendTargetLUT, float blendTimeInSec, Action onFinishBlend)
    {
        LutBlendTexture = blendTargetLUT;
        BlendAmount = 0f;
        blendTime = blendTimeInSec;
        blendElapsed = 0f;
        this.onFinishBlend = onFinishBlend;
        blending = true;
    }

    protected virtual void Update()
    {
        if (!blending) return;
        blendElapsed += Time.deltaTime;
        BlendAmount = blendTime > 0f ? Mathf.Clamp01(blendElapsed / blendTime) : 1f;
        if (BlendAmount < 1f) return;
        LutTexture = LutBlendTexture;
        LutBlendTexture = null;
        BlendAmount = 0f;
        blending = false;
        onFinishBlend?.Invoke();
    }
}
