/*
 * Static helpers used across the game. GetData* read a key from a SimpleJSON node and fall back to
 * a default, the number and time formatters build display text with invariant-culture digits, and
 * the fade coroutines step an alpha once per frame. RectTransformExtensions resize UI elements,
 * and LogoBackgroundResize relies on them.
 */
using System;
using System.Collections;
using System.Globalization;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public static class UtilityFunctions
{
    public static int GetDataInt(this JSONNode node, string key, int defaultValue = 0)
    {
        // The default applies only when the node or key is missing; a present key that isn't an
        // integer, such as "abc", gives AsInt's 0.
        var value = node == null ? null : node[key];
        return value == null ? defaultValue : value.AsInt;
    }

    public static float GetDataFloat(this JSONNode node, string key, float defaultValue = 0)
    {
        var value = node == null ? null : node[key];
        return value == null ? defaultValue : value.AsFloat;
    }

    public static bool GetDataBool(this JSONNode node, string key, bool defaultValue = false)
    {
        var value = node == null ? null : node[key];
        // Text other than true or false reads as true when non-empty, so "0" gives true.
        return value == null ? defaultValue : value.AsBool;
    }

    //logIfMissing: every caller passes false; a missing key gives the default.
    public static string GetDataString(this JSONNode node, string key, bool logIfMissing = false, string defaultValue = null)
    {
        var value = node == null ? null : node[key];
        // A JSON null is kept as the text "null", which is returned here instead of the default.
        return value == null ? defaultValue : (string)value;
    }

    public static string AddCommas(this int number)
    {
        // 1234567 gives "1,234,567" and -1500 gives "-1,500", whatever the device's locale.
        return number.ToString("#,0", CultureInfo.InvariantCulture);
    }

    public static string AddCommas(float number)
    {
        return number.ToString("#,0.##", CultureInfo.InvariantCulture);
    }

    //e.g. PluralCheck(3, "TICKET", "S", true) = "3 TICKETS"
    public static string PluralCheck(this int count, string word, string pluralSuffix, bool withCount)
    {
        // Only a count of exactly 1 takes the singular: 0 gives "0 TICKETS".
        return (withCount ? count.AddCommas() + " " : string.Empty) + word + (count == 1 ? string.Empty : pluralSuffix);
    }

    public static IEnumerator fadeAlphaOnGroup(CanvasGroup group, float from, float to, float duration, Action onComplete = null)
    {
        // A duration of 0 or less skips the loop; inside it time/duration stays below 1, so the
        // line after the loop sets the exact target before onComplete runs.
        for (float time = 0; time < duration; time += Time.deltaTime)
        {
            group.alpha = Mathf.Lerp(from, to, time / duration);
            yield return null;
        }
        group.alpha = to;
        if (onComplete != null)
            onComplete();
    }

    public static IEnumerator fadeAlphaOnImage(Image image, float from, float to, float duration, Action onComplete = null)
    {
        for (float time = 0; time < duration; time += Time.deltaTime)
        {
            SetAlpha(image, Mathf.Lerp(from, to, time / duration));
            yield return null;
        }
        SetAlpha(image, to);
        if (onComplete != null)
            onComplete();
    }

    private static void SetAlpha(Image image, float alpha)
    {
        // image.color returns a copy, so the alpha is changed through a new Color assigned back.
        var color = image.color;
        image.color = new Color(color.r, color.g, color.b, alpha);
    }

    public static Color DarkenColor(Color color)
    {
        return new Color(color.r * 0.7f, color.g * 0.7f, color.b * 0.7f, color.a);
    }

    //A mini-game time: seconds as m:ss.hh
    public static string GetTime(float seconds)
    {
        // Rounding to hundredths first keeps the carries right: 75.456 gives 7546, so 1 minute, 75
        // % 60 = 15 seconds and 46 hundredths, "1:15.46". Minutes don't wrap, so 3600 gives
        // "60:00.00".
        var hundredths = (int)Math.Round(seconds * 100);
        return string.Format("{0}:{1:00}.{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
    }

    //e.g. 3725 = "1 hour 2 minutes 5 seconds"
    public static string ConvertSecondsToFriendlyString(int seconds)
    {
        var text = string.Empty;
        if (seconds >= 3600)
            text += (seconds / 3600).PluralCheck("hour", "s", true) + " ";
        if (seconds % 3600 >= 60)
            text += (seconds / 60 % 60).PluralCheck("minute", "s", true) + " ";
        // 3600 gives just "1 hour", since seconds are added only when non-zero or when nothing
        // else was added; 0 gives "0 seconds".
        if (seconds % 60 != 0 || text == string.Empty)
            text += (seconds % 60).PluralCheck("second", "s", true);
        return text.Trim();
    }

    //Daily limits and leaderboards reset at midnight Arizona time (UTC-7, no daylight saving).
    public static string TimeTillMidnightAZ()
    {
        // Shifting UTC by -7 hours makes Date the Arizona midnight: 06:30 UTC is 23:30 the day
        // before there, leaving 1800 seconds, "30 minutes". The cast drops fractional seconds.
        var arizonaNow = DateTime.UtcNow.AddHours(-7);
        return ConvertSecondsToFriendlyString((int)(arizonaNow.Date.AddDays(1) - arizonaNow).TotalSeconds);
    }

    //Fits the logo's width to its sprite at the logo's height, and gives the background the same border around it.
    public static void LogoBackgroundResize(Image logo, Image background)
    {
        if (logo.sprite == null || logo.sprite.rect.height == 0)
            return;
        var logoRect = logo.rectTransform;
        // The border is measured before the logo's width changes. A background 120 high around a
        // logo 100 high gives 20; a 300x150 sprite then makes the logo 200 wide and the background
        // 220.
        var border = background.rectTransform.GetHeight() - logoRect.GetHeight();
        logoRect.SetWidth(logoRect.GetHeight() * logo.sprite.rect.width / logo.sprite.rect.height);
        background.rectTransform.SetWidth(logoRect.GetWidth() + border);
    }
}

public static class RectTransformExtensions
{
    public static float GetWidth(this RectTransform rectTransform)
    {
        return rectTransform.rect.width;
    }

    public static float GetHeight(this RectTransform rectTransform)
    {
        return rectTransform.rect.height;
    }

    public static Vector2 GetSize(this RectTransform rectTransform)
    {
        return rectTransform.rect.size;
    }

    //sizeDelta is the size beyond the anchors' span, so changing it by the difference gives the wanted size.
    public static void SetWidth(this RectTransform rectTransform, float width)
    {
        // With sizeDelta.x at -20 and a rect 280 wide, SetWidth(250) sets -20 + 250 - 280 = -50,
        // giving a rect 250 wide.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + width - rectTransform.rect.width, rectTransform.sizeDelta.y);
    }

    public static void SetHeight(this RectTransform rectTransform, float height)
    {
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y + height - rectTransform.rect.height);
    }
}
