/*
 * Finds the health, gun and space boundary if they are not assigned. Awake then builds one overlay
 * Canvas, with its bars, texts and full-screen tints, entirely in code. Each Update reads their
 * public state and writes fill widths, colours and texts. A bar shows its value by moving the
 * fill's right anchor. Full-screen images are created after the bars and texts, so as later
 * siblings they draw over them. If a reference is missing, only its update step is skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Интерфейс игры. Весь интерфейс создаётся кодом внутри одного Canvas,
/// чтобы его можно было добавить в сцену одним компонентом.
///
/// На экране: полоска здоровья, индикатор размера кома, прицел
/// (зелёный — лёгкий ком, красный — тяжёлый), предупреждение о перегрузе,
/// мигание урона, темнота в космосе и экран смерти.
/// </summary>
public class GameUI : MonoBehaviour
{
    [Header("Ссылки (если пусто, найдутся сами)")]
    public PlayerHealth health;
    public DustGun gun;
    public SpaceBoundary space;

    [Header("Шрифт с кириллицей")]
    public TMP_FontAsset font;

    [Header("Цвета")]
    public Color dustColor = new Color(1f, 0.85f, 0.35f);
    public Color healthFullColor = new Color(0.35f, 0.9f, 0.45f);
    public Color healthLowColor = new Color(0.9f, 0.2f, 0.2f);
    public Color warningColor = new Color(1f, 0.25f, 0.2f);
    public Color spaceWarningColor = new Color(1f, 0.9f, 0.3f);

    RectTransform healthFill;
    RectTransform dustFill;
    Image healthFillImage;
    Image dustFillImage;
    Image crosshair;
    Image damageFlash;
    Image spaceDarkness;
    Image deathFade;
    TextMeshProUGUI healthText;
    TextMeshProUGUI dustText;
    TextMeshProUGUI holdWarningText;
    TextMeshProUGUI heavyText;
    TextMeshProUGUI spaceWarningText;
    TextMeshProUGUI deathText;

    void Awake()
    {
        if (health == null) health = FindAnyObjectByType<PlayerHealth>();
        if (gun == null) gun = FindAnyObjectByType<DustGun>();
        if (space == null) space = FindAnyObjectByType<SpaceBoundary>();

        BuildUI();
    }

    void BuildUI()
    {
        // The canvas is a scene root, not a child of this object, so it is not destroyed together
        // with it.
        GameObject canvasObject = new GameObject("GameCanvas");
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 10;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        // Sizes below are in 1920x1080 reference units, with width and height weighted equally; at
        // 3840x2160 everything doubles.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        Transform canvasTransform = canvasObject.transform;

        // Полоски анкорятся к левому нижнему углу (0, 0), чтобы offset
        // из Place отсчитывался от этого угла Canvas.
        Vector2 center = new Vector2(0.5f, 0.5f);
        Vector2 bottomLeft = Vector2.zero;

        // —— Прицел ——
        crosshair = MakeImage("Crosshair", canvasTransform, Color.white);
        // Place also sets the pivot to the anchor, so this 8x8 square is centred exactly where
        // RefreshAim casts its viewport ray.
        Place(crosshair.rectTransform, center, Vector2.zero, new Vector2(8, 8));

        // —— Полоска здоровья ——
        healthFill = MakeBar("HealthBar", canvasTransform, bottomLeft, new Vector2(40, 40), new Vector2(420, 34),
            healthFullColor, out healthFillImage, out healthText);

        // —— Полоска кома пыли ——
        dustFill = MakeBar("DustBar", canvasTransform, bottomLeft, new Vector2(40, 90), new Vector2(420, 34),
            dustColor, out dustFillImage, out dustText);

        // —— Текст-подсказки ——
        spaceWarningText = MakeText("SpaceWarning", canvasTransform, new Vector2(0.5f, 1), new Vector2(0, -110),
            new Vector2(1400, 70), 48, spaceWarningColor);
        // The pivot is at the top edge, so this box starts 190 units below the screen top, 10
        // below the space warning's 70-unit box at -110.
        holdWarningText = MakeText("HoldWarning", canvasTransform, new Vector2(0.5f, 1), new Vector2(0, -190),
            new Vector2(1400, 70), 48, warningColor);
        // An offset of -60 from the centre puts the hint just under the crosshair.
        heavyText = MakeText("HeavyHint", canvasTransform, center, new Vector2(0, -60),
            new Vector2(800, 50), 34, Color.white);

        // —— Эффекты во весь экран ——
        damageFlash = MakeImage("DamageFlash", canvasTransform, new Color(1, 0, 0, 0));
        // Alpha 0 starts the tints invisible, and MakeImage turns raycasting off, so they never
        // block pointer input.
        Stretch(damageFlash.rectTransform);
        spaceDarkness = MakeImage("SpaceDarkness", canvasTransform, new Color(0, 0, 0, 0));
        Stretch(spaceDarkness.rectTransform);
        deathFade = MakeImage("DeathFade", canvasTransform, new Color(0, 0, 0, 0));
        Stretch(deathFade.rectTransform);

        // Created last, so it draws above the death fade.
        deathText = MakeText("DeathText", canvasTransform, center, Vector2.zero, new Vector2(1600, 140), 80, Color.white);
    }

    void Update()
    {
        UpdateHealth();
        UpdateGun();
        UpdateOverlays();
    }

    void UpdateHealth()
    {
        if (health == null) return;

        // The guard avoids dividing by zero; 35 of 100 gives 0.35, a bar 35% wide and a colour 35%
        // of the way from low to full.
        float ratio = health.maxHealth > 0f ? health.Health / health.maxHealth : 0f;
        SetFill(healthFill, ratio);
        healthFillImage.color = Color.Lerp(healthLowColor, healthFullColor, ratio);
        // CeilToInt never shows 0 while any health above zero remains; 0.2 shows as 1.
        healthText.text = "Здоровье: " + Mathf.CeilToInt(health.Health);
    }

    void UpdateGun()
    {
        if (gun == null) return;

        float holdWarning = gun.HoldWarning01;
        SetFill(dustFill, gun.Size01);
        // При опасном удержании полоска краснеет.
        dustFillImage.color = Color.Lerp(dustColor, warningColor, holdWarning);
        // Size01 of 0.456 reads as 46%.
        dustText.text = "Ком: " + Mathf.RoundToInt(gun.Size01 * 100f) + "%";

        Color cross = Color.white;
        if (gun.Aim == DustGun.AimState.Dust) cross = Color.green;
        else if (gun.Aim == DustGun.AimState.TooHeavy) cross = Color.red;
        crosshair.color = cross;

        // The hint appears only while the button is held over an in-range target with the heavy
        // tag.
        heavyText.text = gun.IsHolding && gun.Aim == DustGun.AimState.TooHeavy
            ? "Слишком тяжёлое"
            : "";

        if (holdWarning > 0f)
        {
            holdWarningText.text = "Ком нестабилен! Отпусти!";
            Color c = warningColor;
            // Alpha pulses between 0.3 and 1.0, about 2.2 times a second (14 rad/s).
            c.a = 0.65f + 0.35f * Mathf.Sin(Time.time * 14f);
            holdWarningText.color = c;
        }
        else
        {
            holdWarningText.text = "";
        }
    }

    void UpdateOverlays()
    {
        if (health != null)
        {
            damageFlash.color = new Color(1, 0, 0, health.DamageFlash);
            deathFade.color = new Color(0, 0, 0, health.Fade);
            // The message waits until the fade is at least 0.99 opaque, so it appears over black.
            deathText.text = (health.IsDead && health.Fade >= 0.99f) ? health.DeathMessage : "";
        }

        if (space != null)
        {
            float darkness = space.Darkness;
            // Даже при максимальной дали от Земли экран не делается
            // полностью чёрным, игроку ещё нужно видеть обратный путь.
            spaceDarkness.color = new Color(0, 0, 0, darkness * 0.85f);
            // The warning shows for any darkness above zero, even before the tint is noticeable;
            // full darkness gives alpha 0.85.
            spaceWarningText.text = darkness > 0f
                ? "Связь с Землёй нестабильна!"
                : "";
        }
    }

    RectTransform MakeRect(string objectName, Transform parent)
    {
        GameObject go = new GameObject(objectName, typeof(RectTransform));
        RectTransform rt = go.GetComponent<RectTransform>();
        // worldPositionStays false keeps the local layout values instead of compensating for the
        // canvas scale.
        rt.SetParent(parent, false);
        return rt;
    }

    Image MakeImage(string objectName, Transform parent, Color color)
    {
        RectTransform rt = MakeRect(objectName, parent);
        Image img = rt.gameObject.AddComponent<Image>();
        img.color = color;
        img.raycastTarget = false;
        return img;
    }

    void Place(RectTransform rt, Vector2 anchor, Vector2 position, Vector2 size)
    {
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        // Because pivot and anchor match, an anchor of (0,0) with offset (40,40) puts the
        // element's own bottom-left corner 40 units in from the parent's bottom-left.
        rt.pivot = anchor;
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
    }

    void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    TextMeshProUGUI MakeText(string objectName, Transform parent, Vector2 anchor,
        Vector2 position, Vector2 size, float fontSize, Color color,
        TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        RectTransform rt = MakeRect(objectName, parent);
        Place(rt, anchor, position, size);

        TextMeshProUGUI text = rt.gameObject.AddComponent<TextMeshProUGUI>();
        if (font != null) text.font = font;
        text.fontSize = fontSize;
        text.color = color;
        text.alignment = alignment;
        text.raycastTarget = false;
        text.text = "";
        return text;
    }

    RectTransform MakeBar(string objectName, Transform parent, Vector2 anchor,
        Vector2 position, Vector2 size, Color fillColor,
        out Image fillImage, out TextMeshProUGUI label)
    {
        // The label is created after the fill, so it draws over it; both are children of this
        // dark, semi-transparent background.
        Image background = MakeImage(objectName, parent, new Color(0, 0, 0, 0.55f));
        Place(background.rectTransform, anchor, position, size);

        fillImage = MakeImage("Fill", background.transform, fillColor);
        RectTransform fillRT = fillImage.rectTransform;
        Stretch(fillRT);

        label = MakeText("Label", background.transform, new Vector2(0.5f, 0.5f),
            Vector2.zero, size, 24, Color.white);

        // Returning the fill lets SetFill resize it on every later frame.
        return fillRT;
    }

    void SetFill(RectTransform fill, float value)
    {
        // Stretch left the offsets at zero, so the fill spans from the left edge to this fraction;
        // 0.25 covers the left quarter, and values outside 0..1 are clamped.
        fill.anchorMax = new Vector2(Mathf.Clamp01(value), 1f);
    }
}
