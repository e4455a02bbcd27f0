// Stand-in for the host: UnityEngine's RectTransform (the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine
{
    // A transform with a rectangle laid out in its parent's rectangle, as Unity's UI does: the anchors mark a
    // region of the parent's rect (a point when min == max), sizeDelta is the size beyond that region, the
    // pivot is the rect's own fixed point, and anchoredPosition is where the pivot sits from the anchors'
    // reference point. localPosition follows from these; when a rect changes, the rects inside it keep their
    // anchoredPosition, as in Unity. A root canvas that draws to the screen is the screen's size.
    public partial class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        protected internal RectTransform() { }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => ChangeRect(() => m_AnchorMin = value);
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => ChangeRect(() => m_AnchorMax = value);
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => ChangeRect(() => m_SizeDelta = value);
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => ChangeRect(() => m_Pivot = value);
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference();
                return new Vector2(m_LocalPosition.x - reference.x, m_LocalPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                m_LocalPosition = new Vector3(reference.x + value.x, reference.y + value.y, m_LocalPosition.z);
            }
        }

        // The lower left corner's offset from the lower left anchor.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - (anchoredPosition - Mul(m_SizeDelta, m_Pivot));
                Vector2 position = anchoredPosition + Mul(offset, Vector2.one - m_Pivot);
                sizeDelta = m_SizeDelta - offset;
                anchoredPosition = position;
            }
        }

        // The upper right corner's offset from the upper right anchor.
        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - (anchoredPosition + Mul(m_SizeDelta, Vector2.one - m_Pivot));
                Vector2 position = anchoredPosition + Mul(offset, m_Pivot);
                sizeDelta = m_SizeDelta + offset;
                anchoredPosition = position;
            }
        }

        // The rectangle in local space, around the pivot.
        public Rect rect
        {
            get
            {
                Vector2 size;
                if (IsScreenCanvas()) size = new Vector2(Screen.width, Screen.height);
                else
                {
                    Vector2 parent = ParentRect().size;
                    size = Mul(parent, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                }
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // Bottom left, top left, top right, bottom right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        // ---- layout ----

        // A root canvas drawing to the screen is laid out by the screen, not by its own values.
        private bool IsScreenCanvas()
        {
            if (m_GameObject == null) return false;
            Canvas canvas = m_GameObject.GetComponent<Canvas>();
            return canvas != null && canvas.renderMode != RenderMode.WorldSpace && canvas.isRootCanvas;
        }

        // The parent's rect; outside a rect parent the anchors work on an empty rect at the origin.
        private Rect ParentRect() => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // The point of the parent's rect that anchoredPosition counts from.
        private Vector2 AnchorReference()
        {
            Rect parent = ParentRect();
            Vector2 anchor = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return parent.min + Mul(parent.size, anchor);
        }

        // Applies a change to this rect, keeping the anchored positions of it and of the rects inside it.
        private void ChangeRect(System.Action change)
        {
            var kept = new List<KeyValuePair<RectTransform, Vector2>>();
            Keep(this, kept);
            change();
            foreach (KeyValuePair<RectTransform, Vector2> k in kept) k.Key.anchoredPosition = k.Value;
        }

        private static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        private static void Keep(Transform t, List<KeyValuePair<RectTransform, Vector2>> kept)
        {
            if (t is RectTransform r) kept.Add(new KeyValuePair<RectTransform, Vector2>(r, r.anchoredPosition));
            foreach (Transform child in t.m_Children) Keep(child, kept);
        }
    }
}
