/// <summary>
/// Applies a pixelation and colour effect to a camera's rendered image by running it through a
/// material built from pixShader. Each frame, OnRenderImage first calls CheckResources, which
/// creates or reuses the material and reports whether the effect is supported. It then turns the
/// inspector fields into shader vectors, floats and keywords, and blits the source through the
/// material. If the effect is unsupported, or both effects are near zero, the image is copied
/// unchanged.
/// </summary>
[System.Serializable]
[UnityEngine.AddComponentMenu("Image Effects/Pixatron")]
[UnityEngine.RequireComponent(typeof(UnityEngine.Camera))]
[UnityEngine.ExecuteInEditMode]
public class Pixatron : PostEffectsBase {
    [UnityEngine.Range(0, 300)]
    public float pixelationQuantity;
    [UnityEngine.Range(0, 5)]
    public float pixelationAspectRatio;
    public UnityEngine.Vector2 pixelCenter;
    [UnityEngine.Tooltip("Allows either centering the block growth around a point on the screen, or sliding the blocks around.")]
    public bool PixelCenterMode;
    [UnityEngine.Range(0, 1)]
    public float colorCat;
    [UnityEngine.Range(0, 1)]
    public float colorCatCenter;
    public UnityEngine.Shader pixShader;
    private UnityEngine.Material pixMaterial;
    public UnityEngine.FilterMode filterMode;

    public Pixatron() {
        pixelationQuantity = 0.2f;
        pixelationAspectRatio = 0.5f;
        pixelCenter = new UnityEngine.Vector2(0.5f, 0.5f);
        colorCat = 0.1f;
        colorCatCenter = 0.5f;
        filterMode = UnityEngine.FilterMode.Point;
    }

    /// <summary>
    /// Must run before the material is used, since it can replace pixMaterial and sets isSupported.
    /// </summary>
    public override bool CheckResources() {
        CheckSupport(false);
        pixMaterial = CheckShaderAndCreateMaterial(pixShader, pixMaterial);

        if (!isSupported)
            ReportAutoDisable();
        return isSupported;
    }

    public override void OnRenderImage(UnityEngine.RenderTexture source, UnityEngine.RenderTexture destination) {
        // Because && binds tighter than ||, the copy-through happens when resources fail, or when
        // pixelation and colorCat are both below their thresholds.
        if (!CheckResources() || (pixelationQuantity < 0.05f) && colorCat < 0.002f)
        {
            UnityEngine.Graphics.Blit(source, destination);
            return;
        }

        UnityEngine.RenderTexture pixTex = UnityEngine.RenderTexture.GetTemporary(source.width, source.height);
        UnityEngine.Vector3 ScreenSize = new UnityEngine.Vector3(pixTex.width, pixTex.height);
        // Block size in UV units, stretched by the aspect ratio: quantity 100 on a 1000x500 screen
        // with ratio 0.5 gives x = 100/1000*0.5 = 0.05 and y = 100/500/0.5 = 0.4.
        UnityEngine.Vector2 pixelation = new UnityEngine.Vector2(pixelationQuantity / ScreenSize.x * pixelationAspectRatio, pixelationQuantity / ScreenSize.y / pixelationAspectRatio);
        UnityEngine.Vector2 pxcenter = pixelCenter;
        // In this mode the centre is scaled by the block size, so (0.5, 0.5) with blocks of (0.05,
        // 0.4) becomes (0.025, 0.2).
        if (PixelCenterMode)
        {
            pxcenter.x = pxcenter.x * pixelation.x;
            pxcenter.y = pxcenter.y * pixelation.y;
        }

        if (pixelation.x < 0.002f && pixelation.y < 0.002f)
            pixMaterial.DisableKeyword("ENABLE_PIXEL");
        else
            pixMaterial.EnableKeyword("ENABLE_PIXEL");
            
        if (colorCat < 0.005f)
            pixMaterial.DisableKeyword("ENABLE_COLORCAT");
        else
            pixMaterial.EnableKeyword("ENABLE_COLORCAT");

        pixMaterial.SetVector("_pxcenter", pxcenter);
        pixMaterial.SetVector("_pixelation", pixelation);
        pixMaterial.SetTexture("_pixTex", pixTex);
        pixMaterial.SetVector("_ScreenSize", ScreenSize);
        pixMaterial.SetFloat("_colorcat", colorCat);
        // The centre is passed already multiplied by colorCat, so it shrinks to zero as colorCat
        // does.
        pixMaterial.SetFloat("_colorcatcenter", colorCatCenter * colorCat);

        UnityEngine.Graphics.Blit(source, destination, pixMaterial, 0);
        // The temporary texture is released only after the blit that reads it.
        UnityEngine.RenderTexture.ReleaseTemporary(pixTex);
    }

    public override void Main() {
    
    }
}
