/*
 * A camera image effect that pushes zoom, rotation, centre, aspect and a tint colour into a shader
 * material every frame, and can animate the zoom as repeating pulses and cycle the tint through
 * hues. OnRenderImage calls CheckResources first, which builds the material from the shader, and
 * copies the image unchanged when that reports no support. Animation timers live in private fields
 * and accumulate across frames.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Gratuitous Dubstep")]
[Serializable]
public class GratuitousDubstep : PostEffectsBase
{
    [Range(-10f, 10f)]
    public float ZoomAmount;

    [Range(-360f, 360f)]
    public float Rotate;

    [Range(-5f, 5f)]
    public float ZoomAspectRatio;

    public Vector2 Center;

    public Shader dubShader;

    public Color dubColorz;

    private Material dubMaterial;

    public TextureWrapMode sweetWraps;

    [Range(0f, 5f)]
    public float dubWubs;

    [Range(0f, 10f)]
    public float rainbowBlainbo;

    private double dubWubZoomTime;

    private double dubRainbowPos;

    private double dubZoomQty;

    public GratuitousDubstep()
    {
        this.ZoomAmount = 1.0f;
        this.Rotate = 1.0f;
        this.ZoomAspectRatio = 1.0f;
        this.Center = new Vector2((float)0, (float)0);
        // Starting at 1 gives the first pulse unit amplitude before any random value is drawn.
        this.dubZoomQty = 1.0f;
    }

    public override bool CheckResources()
    {
        this.CheckSupport(false);
        this.dubMaterial = this.CheckShaderAndCreateMaterial(this.dubShader, this.dubMaterial);
        if (!this.isSupported) this.ReportAutoDisable();
        return this.isSupported;
    }

    public override void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!this.CheckResources())
        {
            Graphics.Blit(source, destination);
        }
        else
        {
            RenderTexture renderTexture;
            // Temporary texture matching the source size, bound as _pixTex and released after the
            // blit.
            renderTexture = RenderTexture.GetTemporary(source.width, source.height);
            Vector3 vector;
            vector = new Vector3((float)renderTexture.width, (float)renderTexture.height);
            this.dubRainbowPos += PreciseTime.deltaTime * this.rainbowBlainbo;
            // Higher amplitude also makes the pulse run faster, since time advances by dubWubs
            // times dubZoomQty.
            this.dubWubZoomTime += PreciseTime.deltaTime * this.dubWubs * this.dubZoomQty;
            // Speeds within 0.02 of zero count as off, leaving ZoomAmount at its set value.
            if (!(Math.Abs(this.dubWubs) <= 0.02f))
            {
                // With dubWubs 1 and dubZoomQty 1, time 0 gives zoom 0.6 and time pi/2 gives 1.6.
                this.ZoomAmount = (float)(Mathf.Sin((float)this.dubWubZoomTime) * 1.0f * this.dubZoomQty * this.dubWubs + 0.6f);
                // Past pi the sine would go negative, so each pulse is one positive hump, then
                // restarts with a random amplitude from 1 to 7.
                if (!(this.dubWubZoomTime <= 3.14159f))
                {
                    this.dubZoomQty = UnityEngine.Random.Range(1.0f, 7.0f);
                    this.dubWubZoomTime = (float)0;
                }
            }
            // Hue is the fractional part of the position; brightness is rainbowBlainbo/4.
            if (!(Math.Abs(this.dubRainbowPos) <= 0.02f)) this.dubColorz = HelperMethods.HSVToRGB(Mathf.Repeat((float)this.dubRainbowPos, 1.0f), 1.0f, this.rainbowBlainbo / 4.0f);
            this.dubMaterial.SetVector("_Center", this.Center);
            this.dubMaterial.SetFloat("_Zoom", this.ZoomAmount);
            this.dubMaterial.SetFloat("_RotateZ", this.Rotate);
            this.dubMaterial.SetColor("_DubColorz", this.dubColorz);
            this.dubMaterial.SetFloat("_ZoomAspect", this.ZoomAspectRatio);
            this.dubMaterial.SetTexture("_pixTex", renderTexture);
            this.dubMaterial.SetVector("_ScreenSize", vector);
            Graphics.Blit(source, destination, this.dubMaterial, 0);
            RenderTexture.ReleaseTemporary(renderTexture);
        }
    }

    public override void Main()
    {
    }
}
