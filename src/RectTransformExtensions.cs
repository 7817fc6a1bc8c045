/*
 * Helpers that place and resize a RectTransform in terms of its lower-left corner and its pivot.
 */
using UnityEngine;

public static class RectTransformExtensions {

    public static void setLeftBottomPosition(RectTransform t, Vector2 pos)
    {
        // Adds pivot times size to the corner: width 100 with pivot x 0.5 puts localPosition.x at
        // pos.x + 50; z is kept.
        t.localPosition = new Vector3(pos.x + (t.pivot.x * t.rect.width), pos.y + (t.pivot.y * t.rect.height), t.transform.localPosition.z);
    }

    public static void setSize(RectTransform t, Vector2 size)
    {
        // Splits the size change by pivot so the pivot stays fixed: growing width 100 to 140 with
        // pivot x 0.25 moves offsetMin.x by -10 and offsetMax.x by +30.
        Vector2 oldSize = t.rect.size;
        Vector2 deltaSize = size - oldSize;
        t.offsetMin = t.offsetMin - new Vector2(deltaSize.x * t.pivot.x, deltaSize.y * t.pivot.y);
        t.offsetMax = t.offsetMax + new Vector2(deltaSize.x * (1f - t.pivot.x), deltaSize.y * (1f - t.pivot.y));
    }
}
