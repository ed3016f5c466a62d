/*
 * Shows a boss health bar with a trailing damage bar. UpdateHealthBar sets a target, and
 * HealthBarLerp slides the main fill to it over 0.25 seconds while the flame fades in. When that
 * slide ends, DamageBarLerp waits 2 seconds, eases the damage fill down over 1 second while moving
 * the end point along, and then fades the flame out. SetVisible resets both bars and the spark, or
 * hides the bar and stops every coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BossHealthBar : MonoBehaviour
{
    private Vector3 endPointStartPos = new Vector3(526.3f, 0f, 0f);

    private Vector3 sparkStartPos = new Vector3(-0.7f, 36.2f, 0f);

    /// <summary>
    /// Once the damage bar's tip would fall below this x, the spark is detached from the end point.
    /// </summary>
    private float minX = -220.5f;

    public Image image;

    public Image damageBar;

    public RectTransform endPoint;

    public Image flameImage;

    public Image sparkImage;

    private bool healthBarIsLerping;

    public float fadeTime = 0.05f;

    private float targetRatio = 1f;

    public void SetVisible(bool visible)
    {
        if (visible)
        {
            gameObject.SetActive(true);
            StopAllCoroutines();
            healthBarIsLerping = false;
            targetRatio = 1f;
            image.fillAmount = 1f;
            damageBar.fillAmount = 1f;
            CalculateEndPoint();
            endPoint.anchoredPosition = endPointStartPos;
            sparkImage.rectTransform.SetParent(endPoint);
            sparkImage.rectTransform.anchoredPosition = sparkStartPos;
            return;
        }
        healthBarIsLerping = false;
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    public void UpdateHealthBar(float newRatio)
    {
        // Coroutines cannot start on an inactive object, so a hidden bar ignores updates.
        if (!gameObject.activeSelf)
        {
            return;
        }

        targetRatio = newRatio;
        // A running lerp reads targetRatio every frame, so new damage during it redirects that
        // lerp rather than starting another.
        if (!healthBarIsLerping)
        {
            StartCoroutine("HealthBarLerp");
        }
    }

    private IEnumerator HealthBarLerp()
    {
        var timer = 0f;
        var duration = 0.25f;
        var startRatio = image.fillAmount;
        // This is set in the coroutine's first synchronous step, before UpdateHealthBar returns,
        // so a second call in the same frame does not start a second lerp.
        healthBarIsLerping = true;
        StartCoroutine("FlameFadeInLerp");
        while (timer < duration)
        {
            timer += Time.deltaTime;
            image.fillAmount = Mathf.Lerp(startRatio, targetRatio, timer / duration);
            yield return null;
        }
        image.fillAmount = targetRatio;
        healthBarIsLerping = false;
        // Restarting resets the 2-second wait, so the trailing bar only moves once hits stop.
        // Start and stop both use the name, because StopCoroutine by name only stops coroutines
        // that were started by name.
        StopCoroutine("DamageBarLerp");
        StartCoroutine("DamageBarLerp");
        yield break;
    }

    private IEnumerator DamageBarLerp()
    {
        var timer = 0f;
        var duration = 1f;
        // The start is taken when the coroutine begins, so the trailing bar slides from where it
        // was to the latest target.
        var startRatio = damageBar.fillAmount;
        while (healthBarIsLerping)
        {
            yield return null;
        }
        yield return new WaitForSeconds(2f);
        while (timer < duration)
        {
            timer += Time.deltaTime;
            damageBar.fillAmount = Mathf.Lerp(startRatio, targetRatio, timer / duration);
            CalculateEndPoint();
            yield return null;
        }
        damageBar.fillAmount = targetRatio;
        StartCoroutine("FlameFadeOutLerp");
        yield break;
    }

    private IEnumerator FlameFadeInLerp()
    {
        // Each fade stops the other, so only one of them drives the flame's alpha at a time.
        StopCoroutine("FlameFadeOutLerp");
        var timer = 0f;
        var duration = fadeTime;
        var startColor = flameImage.color;
        var endColor = new Color(flameImage.color.r, flameImage.color.g, flameImage.color.b, 1f);
        while (timer < duration)
        {
            timer += Time.deltaTime;
            flameImage.color = Color.Lerp(startColor, endColor, timer / duration);
            yield return null;
        }
        yield break;
    }

    private IEnumerator FlameFadeOutLerp()
    {
        StopCoroutine("FlameFadeInLerp");
        var timer = 0f;
        var duration = fadeTime;
        var startColor = flameImage.color;
        var endColor = new Color(flameImage.color.r, flameImage.color.g, flameImage.color.b, 0f);
        while (timer < duration)
        {
            timer += Time.deltaTime;
            flameImage.color = Color.Lerp(startColor, endColor, timer / duration);
            yield return null;
        }
        yield break;
    }

    private void CalculateEndPoint()
    {
        // The end point tracks the damage bar's tip; a bar 500 wide at fill 0.4 puts it 200 to the
        // right of the bar's anchored position.
        var v = new Vector2(damageBar.rectTransform.sizeDelta.x * damageBar.fillAmount, 0f);
        if (v.x + damageBar.rectTransform.anchoredPosition.x < minX && sparkImage.rectTransform.parent == endPoint.transform)
        {
            // Only SetVisible(true) moves the spark back under the end point.
            sparkImage.rectTransform.SetParent(endPoint.transform.parent.GetComponent<RectTransform>());
        }
        endPoint.anchoredPosition = damageBar.rectTransform.anchoredPosition + v;
    }
}
