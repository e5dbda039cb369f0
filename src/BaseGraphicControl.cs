/*
 * Connects the base fade and gray-out logic to whatever renderable component the GameObject
 * carries: a TextFieldExtension, a tk2d sprite, a BaseMesh, a SpriteRenderer or a Spine
 * SkeletonAnimation. Awake caches those components together with the starting color, scale and
 * material, and later calls work relative to these base values. ShowProgress turns fade progress
 * into alpha as a fraction of the base alpha. SetColor and RestoreTK2DDefaultColor change or reset
 * the color, and gray-out either recolors text or swaps in a grayscale material for the atlas.
 */
using UnityEngine;
using Spine;

public class BaseGraphicControl : BaseControl
{
    public bool allowChangeColor = true;
    protected TextFieldExtension _textMesh;
    protected tk2dBaseSprite _sprite;
    protected BaseMesh _baseMesh;
    protected SkeletonAnimation _animationMesh;

    protected Color _baseColor;
    protected Vector3 _v3BaseScale;
    private Material _defaultMaterial;
    private MeshRenderer _meshRenderer;
    private SpriteRenderer _spriteRenderer;

    protected override void Awake()
    {
        base.Awake();

        // The default material comes from the MeshRenderer when present, otherwise from the
        // SpriteRenderer; un-graying puts it back on the MeshRenderer.
        _meshRenderer = GetComponent<MeshRenderer>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
        if (_meshRenderer != null)
        {
            _defaultMaterial = _meshRenderer.material;
        }
        else if (_spriteRenderer != null)
        {
            _defaultMaterial = _spriteRenderer.material;
        }

        _textMesh = GetComponent<TextFieldExtension>();
        _sprite = GetComponent<tk2dBaseSprite>();
        _baseMesh = GetComponent<BaseMesh>();
        _animationMesh = GetComponent<SkeletonAnimation>();

        // Captured after the components are cached because GetColor and GetScale read from them;
        // these base values anchor relative alpha and scale.
        _baseColor = GetColor();
        _v3BaseScale = GetScale();
    }

    protected override void ShowInternal(float fadingTime)
    {
        base.ShowInternal(fadingTime);
    }

    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
    }

    protected override void OnHideCompleted()
    {
        base.OnHideCompleted();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void OnGrayedOut(bool bGrayOut)
    {
        base.OnGrayedOut(bGrayOut);

        // For text
        if (bGrayOut)
        {
            // Text that may change color is tinted with the grayscale of its base color without
            // saving it, so un-graying can restore _baseColor.
            if (_textMesh != null && allowChangeColor)
            {
                SetColor(Usefull.Color.GetGrayscale(_baseColor), false, true, false);
            }
            else if (Singleton.SharedSceneManager.IsInitialized())
            {
                // Other controls get an atlas-specific grayscale material, looked up by the
                // default material's main texture name; nothing changes if none is found or there
                // is no MeshRenderer.
                Material newMaterial = Singleton.SharedSceneManager.sharedSceneContainer.materialContainer.GetGreyscaleMaterialForAtlas(_defaultMaterial.mainTexture.name);
                if (newMaterial != null && _meshRenderer != null)
                {
                    _meshRenderer.material = newMaterial;
                }
            }
        }
        else
        {
            if (_textMesh != null && allowChangeColor)
            {
                // Restores the base RGB but leaves alpha, so a fade in progress keeps its opacity.
                RestoreTK2DDefaultColor(false, true);
            }
            else if (_meshRenderer != null)
            {
                _meshRenderer.material = _defaultMaterial;
            }
        }

        if (_spriteRenderer != null)
        {
            Debug.Log("OnGrayedOut not implemented for sprite renderer");
        }
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void ShowProgress(float fShowProgress)
    {
        // Each fade step becomes visible by setting alpha to progress × base alpha.
        base.ShowProgress(fShowProgress);
        SetRelativeAlpha(fShowProgress);
    }

    public void SetColor256(int iRed, int iGreen, int iBlue)
    {
        // Components are divided by 255; e.g. (255, 128, 0) gives (1, 0.502, 0). The color is
        // saved as the base and its RGB applied, while alpha is left as is.
        Color tempColor = new Color((float)iRed / 255, (float)iGreen / 255, (float)iBlue / 255, 1f);
        SetColor(tempColor, true, true, false);
    }

    // save - save color as default color    
    // applyAlpha - apply alpha from new color
    // applyColor - apply color from new color
    /// <summary>
    /// Sets the color. Please not applyAlpha applied to all controls, but applyColor - only for texts
    /// </summary>
    /// <param name="newColor">New color.</param>
    /// <param name="save">If set to <c>true</c> save.</param>
    /// <param name="applyColor">If set to <c>true</c> apply color.</param>
    /// <param name="applyAlpha">If set to <c>true</c> apply alpha.</param>
    public void SetColor(Color newColor, bool save = true, bool applyColor = true, bool applyAlpha = true)
    {
        if (!allowChangeColor)
            return;

        Color tmpColor = newColor;
        // The unmasked newColor becomes the base, including its alpha, even when only RGB is
        // applied.
        if (save)
        {
            _baseColor = newColor;
        }

        if (applyColor || applyAlpha)
        {
            // Masking: a channel group that is not applied is copied from the current color, so
            // only the requested channels change.
            if (!applyColor)
            {
                Color tempColor = GetColor();
                newColor.r = tempColor.r;
                newColor.g = tempColor.g;
                newColor.b = tempColor.b;
            }

            if (!applyAlpha)
            {
                newColor.a = GetColor().a;
            }

            // Only the first present of text, tk2d sprite and BaseMesh is written; the text also
            // receives the unmasked color.
            if (_textMesh != null)
            {
                _textMesh.SetColor(newColor, tmpColor);
            }
            else if (_sprite != null)
            {
                _sprite.color = newColor;
            }
            else if (_baseMesh != null)
            {
                _baseMesh.SetColor(newColor);
            }

            // While fully shown, alpha is then reset to the base alpha, so the visible alpha
            // follows _baseColor.a; mid-fade, the next fade step rewrites it.
            if (_visibilityState == VisibilityState.SHOW)
            {
                SetRelativeAlpha(1f);
            }
        }
    }

    // Restores default color for texts, sprites and meshes
    // restore alpha -  means that alpha should be restored
    public void RestoreTK2DDefaultColor(bool restoreAlpha, bool restoreColorIfGrayedOut)
    {
        if (!IsActive() || !allowChangeColor)
            return;

        // Grayscale is kept only for text when restoreColorIfGrayedOut is false and the control is
        // still grayed out; every other case reapplies the saved base color without saving it
        // again.
        if (_textMesh != null && !restoreColorIfGrayedOut && IsGrayedOut())
        {
            // restore greyscale only for active texts
            SetColor(Usefull.Color.GetGrayscale(_baseColor), false, true, restoreAlpha);
        }
        else
        {
            SetColor(_baseColor, false, true, restoreAlpha);
        }
    }

    public Color GetTK2DDefaultColor()
    {
        return _baseColor;
    }

    // Sets svale multiplier relative default prefab scale
    public void SetTK2DScaleMultiplier(float scaleX, float scaleY)
    {
        // Scales relative to the scale captured in Awake, with z unchanged; e.g. base (2, 2, 1)
        // with (1.5, 0.5) gives (3, 1, 1). Only text and tk2d sprites are scaled.
        Vector3 scaleMultiplier = new Vector3(_v3BaseScale.x * scaleX, _v3BaseScale.y * scaleY, _v3BaseScale.z);
        if (_textMesh != null)
        {
            _textMesh.SetScale(scaleMultiplier);
        }
        else if (_sprite != null)
        {
            _sprite.scale = scaleMultiplier;
        }
    }

    // Restores default control scale
    public void RestoreDefaultTK2DScale()
    {
        SetTK2DScaleMultiplier(1, 1);
    }

    // Gets control color
    public Color GetColor()
    {
        // Checked in priority order: text, tk2d sprite, BaseMesh, SpriteRenderer; black when none
        // is present.
        if (_textMesh != null)
        {
            return _textMesh.GetColor();
        }
        else if (_sprite != null)
        {
            return _sprite.color;
        }
        else if (_baseMesh != null)
        {
            return _baseMesh.GetColor();
        }
        else if (_spriteRenderer != null)
        {
            return _spriteRenderer.color;
        }

        return Color.black;
    }

    // Gets control scale
    public Vector3 GetScale()
    {
        // Only text and tk2d sprites have a scale here; all others report (1, 1, 1).
        if (_textMesh != null)
        {
            return _textMesh.GetScale();
        }
        else if (_sprite != null)
        {
            return _sprite.scale;
        }

        return new Vector3(1, 1, 1);
    }

    // Get control opacity relative to it's default
    public float GetRelativeAlpha()
    {
        // Returns 0 when no supported component exists; a base alpha of 0 makes the float division
        // give infinity or NaN instead of throwing.
        float relativeAlpha = 0;
        if (_textMesh != null)
        {
            relativeAlpha = _textMesh.GetColor().a / _baseColor.a;
        }
        else if (_sprite != null)
        {
            relativeAlpha = _sprite.color.a / _baseColor.a;
        }
        else if (_baseMesh != null)
        {
            relativeAlpha = _baseMesh.GetColor().a / _baseColor.a;
        }
        else if (_spriteRenderer != null)
        {
            relativeAlpha = _spriteRenderer.color.a / _baseColor.a;
        }
        else if (_animationMesh != null)
        {
            // For a skeleton, the first slot's alpha stands for the whole control.
            foreach (Slot slot in _animationMesh.skeleton.slots)
            {
                return slot.A / _baseColor.a;
            }
        }

        return relativeAlpha;
    }

    // Set control opacity relative to it's default
    protected void SetRelativeAlpha(float fAlpha)
    {
        Color temp;
        if (_textMesh != null)
        {
            temp = _textMesh.GetColor();
            // Only alpha changes, scaled from the base alpha; e.g. base alpha 0.8 and fAlpha 0.5
            // give 0.4.
            temp.a = fAlpha * _baseColor.a;
            _textMesh.SetColor(temp, false);
        }
        else if (_sprite != null)
        {
            temp = _sprite.color;
            temp.a = fAlpha * _baseColor.a;
            _sprite.color = temp;
        }
        else if (_baseMesh != null)
        {
            temp = _baseMesh.GetColor();
            temp.a = fAlpha * _baseColor.a;
            _baseMesh.SetColor(temp);
        }
        else if (_spriteRenderer != null)
        {
            temp = _spriteRenderer.color;
            temp.a = fAlpha * _baseColor.a;
            _spriteRenderer.color = temp;
        }
        else if (_animationMesh != null)
        {
            if (_animationMesh.skeleton == null)
            {
                Debug.Log("skeleton is null");
                return;
            }

            if (_animationMesh.skeleton.slots == null)
            {
                Debug.Log("slots is null");
                return;
            }

            // Every slot gets the same alpha, replacing any per-slot alpha values.
            foreach (Slot slot in _animationMesh.skeleton.slots)
            {
                slot.A = fAlpha * _baseColor.a;
            }
        }
    }

    public void RefreshDefaultMaterial()
    {
        // Recaptures the current material as the default unless its shader is the grayscale one
        // checked by name, so a grayed-out material never becomes the default.
        if (_meshRenderer != null && _meshRenderer.material != null && _meshRenderer.material.shader.name != "VALVATIX/Grayscale")
        {
            _defaultMaterial = _meshRenderer.material;
        }
    }
}
