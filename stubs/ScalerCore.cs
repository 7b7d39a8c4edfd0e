// 替身：ScalerCore 模组，真实地缩放并记住原始 localScale 以便还原（立即生效）。
using System.Collections.Generic;
using UnityEngine;

namespace ScalerCore
{
    public struct ScaleOptions
    {
        public float Factor, Duration;
        public static ScaleOptions Default => new ScaleOptions { Factor = 1f };
    }

    public static class ScaleManager
    {
        private static readonly Dictionary<GameObject, Vector3> _original = new Dictionary<GameObject, Vector3>();

        public static bool IsScaled(GameObject go) => _original.ContainsKey(go);

        public static bool ApplyIfNotScaled(GameObject go, ScaleOptions opts)
        {
            if (IsScaled(go)) return false;
            _original[go] = go.transform.localScale;
            go.transform.localScale *= opts.Factor;
            return true;
        }

        public static void Restore(GameObject go)
        {
            if (_original.Remove(go, out var scale)) go.transform.localScale = scale;
        }
    }
}
