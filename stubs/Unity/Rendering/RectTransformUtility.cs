// Stand-in for the Unity engine (RectTransformUtility): written for this project, not Unity's code.
// A screen point becomes a ray (from the camera, or with a null camera - a screen space overlay canvas - from
// (x, y, -100) straight along +z, so world units are screen pixels) that is cut with the rect's plane.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        static void Ray(Camera cam, Vector2 screenPos, out Vector3 origin, out Vector3 direction)
        {
            if (cam == null)
            {
                origin = new Vector3(screenPos.x, screenPos.y, -100f);
                direction = Vector3.forward;
                return;
            }
            cam.ScreenRay(screenPos, out origin, out direction);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray(cam, screenPoint, out Vector3 origin, out Vector3 direction);
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / denom;
            if (distance < 0f) return false;
            worldPoint = origin + direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => RectangleContainsScreenPoint(rect, screenPoint, cam, Vector4.zero);

        // offset: left, bottom, right, top padding added around the rect.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            return local.x >= r.xMin - offset.x && local.y >= r.yMin - offset.y && local.x <= r.xMax + offset.z && local.y <= r.yMax + offset.w;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
    }
}
