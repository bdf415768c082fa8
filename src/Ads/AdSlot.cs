namespace Ads
{
    using c;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A surface that shows the ads of its AdGroup. AdManager registers it while it is enabled.
    /// </summary>
    public class AdSlotBase : cj
    {
        public string SceneName;
        public int Id = -1;
        public bool DebugDrawAdRects;
        public AdGroup AdGroup;
        /// <summary>
        /// The slot's on-screen area this frame, worked out by b().
        /// </summary>
        public float VisibleArea;
        /// <summary>
        /// The live DIGA data: seconds shown in each share bucket (0 to 4).
        /// </summary>
        public float[] Exposure = new float[5];
        private int bucket = -1;

        /// <summary>
        /// Clears the live DIGA data.
        /// </summary>
        public void A()
        {
            Array.Clear(Exposure, 0, Exposure.Length);
        }

        /// <summary>
        /// This frame's share bucket.
        /// </summary>
        public void A(int shareBucket)
        {
            bucket = shareBucket;
        }

        /// <summary>
        /// The per-frame step: the frame counts in its bucket, and the area is worked out anew.
        /// </summary>
        public void b()
        {
            if (bucket >= 0)
            {
                Exposure[bucket] += Time.deltaTime;
                bucket = -1;
            }
            VisibleArea = (renderer && renderer.enabled) ? GetArea() : 0f;
        }

        /// <summary>
        /// A slot without ad rects covers no area.
        /// </summary>
        protected virtual float GetArea()
        {
            return 0f;
        }

        private void OnEnable()
        {
            State.OnScriptEnabled(this, true);
        }

        private void OnDisable()
        {
            State.OnScriptEnabled(this, false);
        }
    }

    public class AdSlot : AdSlotBase
    {
        /// <summary>
        /// Groups of four corners, one group per ad rectangle.
        /// </summary>
        public List<Vector3> AdRects = new List<Vector3>();

        /// <summary>
        /// Each quad's area is half the length of the cross product of its diagonals.
        /// </summary>
        protected override float GetArea()
        {
            float area = 0f;
            for (int i = 0; i + 3 < AdRects.Count; i += 4)
            {
                Vector3 p = AdRects[i], q = AdRects[i + 1], r = AdRects[i + 2], s = AdRects[i + 3];
                float ax = r.x - p.x, ay = r.y - p.y, az = r.z - p.z;
                float bx = s.x - q.x, by = s.y - q.y, bz = s.z - q.z;
                float cx = ay * bz - az * by, cy = az * bx - ax * bz, cz = ax * by - ay * bx;
                area += 0.5f * (float)Math.Sqrt(cx * cx + cy * cy + cz * cz);
            }
            return area;
        }
    }

    public class AdSlotGui : AdSlotBase
    {
    }

    public class AdGroup : ScriptableObject
    {
        public Vector2 AdrectUv0;
        public Vector2 AdrectUv1;
        /// <summary>
        /// Editions and Textures are parallel lists: the texture of each edition.
        /// </summary>
        public List<string> Editions = new List<string>();
        public List<string> Textures = new List<string>();
        public int Id;
        public string Name;
        public bool Removeable;
        public int BannerId;
        public int AdRefCount;
    }
}
