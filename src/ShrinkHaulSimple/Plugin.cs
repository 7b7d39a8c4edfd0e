/*
 * Shrinks valuables while they sit in a cart or near an extraction point, and restores them when
 * they leave; ScalerCore performs the actual scaling. Awake binds the settings, Update limits work
 * to one Scan every quarter second, and Scan gathers cart contents, cart collider bounds and
 * extraction positions before judging each valuable. Cart membership comes from two sources: the
 * carts' own item lists, read by reflection in CollectInCartIds, and a position test against each
 * cart's collider bounds. The shared _ours set records which objects this plugin scaled, so only
 * those are ever restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ScalerCore;
using UnityEngine;

namespace ShrinkHaulSimple
{
    // ─────────────────────────────────────────────────────────────────────
    //  缩物搬运 · v0.1.1
    //  依赖 ScalerCore：缩/还原缩放由 ScalerCore 统一执行并同步；
    //  本插件按类型倍率换算出目标缩放值。
    // ─────────────────────────────────────────────────────────────────────
    [BepInPlugin("brametia.ShrinkHaulSimple", "缩物搬运", "0.1.1")]
    [BepInDependency("Vippy.ScalerCore")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake from the plugin's logger; the log helpers drop messages while it is null.
        /// </summary>
        internal static ManualLogSource Log;

        // ── 触发范围 ──
        private static ConfigEntry<bool> _cartEnabled;         // 推车缩小
        private static ConfigEntry<bool> _extractionEnabled;   // 提取点缩小

        // 提取点 = 你带到出口交出去（交货）的地方。ShrinkCart 那些模组只缩推车不缩这里。
        private const float ExtractionRadius = 2.5f;

        // 在推车里再额外缩小的系数
        private const float CartExtraShrink = 0.70f;
        /// <summary>
        /// Expand with this value grows each cart's bounds; at 0 the bounds stay exactly as the
        /// collider reports them.
        /// </summary>
        private const float CartPadding = 0.0f;                // 推车边界外的安全余量

        // ── 通用 ──
        private static ConfigEntry<bool> _hostOnly;
        /// <summary>
        /// Gates only the per-object shrink and restore lines written through LogInfo; output from
        /// Verbose ignores it.
        /// </summary>
        private static ConfigEntry<bool> _verbose;

        // ── 体型倍率（0.1 ~ 1.0）──
        private static ConfigEntry<float> _fTiny, _fSmall, _fMedium, _fBig, _fWide, _fTall, _fVeryTall;

        /// <summary>
        /// Unscaled time before which Update skips scanning, so pausing or changing the time scale
        /// does not stop the checks.
        /// </summary>
        private static float _nextScanAt;

        // 反射缓存：推车里的物品
        private static FieldInfo _inCartObjectsField;
        /// <summary>
        /// Resolved from the runtime type of the first non-null cart entry and reused for every
        /// later entry, so all entries are read as that type.
        /// </summary>
        private static FieldInfo _cartObjectPgoField;

        internal static void LogInfo(string m) { if (Log != null) Log.LogInfo(m); }
        /// <summary>
        /// Writes at debug level, so these lines show only if the logger displays debug output,
        /// whatever the detailed-log setting says.
        /// </summary>
        internal static void Verbose(string m) { if (Log != null) Log.LogDebug(m); }

        /// <summary>
        /// Binds every setting before the first Update, since Update and Scan read each Value
        /// without null checks.
        /// </summary>
        private void Awake()
        {
            Log = Logger;

            _cartEnabled = Config.Bind("触发范围", "推车缩小", true,
                "贵重品放进推车（PhysGrabCart）时缩小。");
            _extractionEnabled = Config.Bind("触发范围", "提取点缩小", true,
                "贵重品进入提取点范围时缩小（ShrinkCart 之类的模组没有这个功能）。");

            _fTiny = Config.Bind("体型倍率", "微小 Tiny", 0.8f,
                RangeDesc("已经很小的物品，轻微缩小。"));
            // The Small default reuses the cart extra factor, so a small valuable in a cart ends
            // at 0.7 × 0.7 = 0.49.
            _fSmall = Config.Bind("体型倍率", "小 Small", CartExtraShrink,
                RangeDesc("小件物品。"));
            _fMedium = Config.Bind("体型倍率", "中 Medium", 0.5f,
                RangeDesc("中等体积。"));
            _fBig = Config.Bind("体型倍率", "大 Big", 0.4f,
                RangeDesc("大件，需要明显缩小才放得下。"));
            _fWide = Config.Bind("体型倍率", "宽 Wide", 0.4f,
                RangeDesc("特别宽，横向占地大。"));
            _fTall = Config.Bind("体型倍率", "高 Tall", 0.4f,
                RangeDesc("比较高。"));
            _fVeryTall = Config.Bind("体型倍率", "超高 VeryTall", 0.3f,
                RangeDesc("最高的一档。"));

            _hostOnly = Config.Bind("通用", "仅房主执行", true,
                "推荐开启：缩放由 ScalerCore 同步，房主执行即可，避免多人重复缩放。");
            _verbose = Config.Bind("通用", "详细日志", false, "输出每次缩放/恢复的明细（含体型与倍率）。");

            LogInfo("缩物搬运 v0.1.1 已加载（依赖 ScalerCore）。");
        }

        private static ConfigDescription RangeDesc(string desc)
        {
            // Every size factor gets this suffix and the 0.1 to 1 range, which BepInEx applies to
            // configured values.
            return new ConfigDescription(desc + " 1.0 = 不缩小。", new AcceptableValueRange<float>(0.1f, 1f));
        }

        // ─────────────────────────────────────────────────────────
        //  扫描：位于推车内或提取点附近的贵重品 → 缩小
        //       离开这些范围的贵重品 → 恢复
        // ─────────────────────────────────────────────────────────
        private void Update()
        {
            try
            {
                if (Time.unscaledTime < _nextScanAt) return;
                // Checking and rescheduling together cap Scan at four runs per second.
                _nextScanAt = Time.unscaledTime + 0.25f;

                // Offline (not in a room) every client scans; in a room with host-only on, only
                // the master client scans and ScalerCore carries the result to others.
                if (_hostOnly.Value && Photon.Pun.PhotonNetwork.InRoom && !Photon.Pun.PhotonNetwork.IsMasterClient)
                    return;

                // Any exception is caught below and logged only at debug level, so one failing
                // scan does not stop later ones.
                Scan();
            }
            catch (Exception e) { Verbose("扫描异常：" + e.Message); }
        }

        // 推车里的物品（instanceID 集合）
        private static void CollectInCartIds(HashSet<int> ids)
        {
            try
            {
                // Looked up once and cached; if the field is missing, the lookup repeats each scan
                // and cart lists contribute nothing.
                if (_inCartObjectsField == null)
                    _inCartObjectsField = typeof(PhysGrabInCart).GetField("inCartObjects",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (_inCartObjectsField == null) return;

                // Carts are found anew each scan, so carts that appear or disappear mid-level are
                // handled.
                var carts = UnityEngine.Object.FindObjectsByType<PhysGrabInCart>(FindObjectsSortMode.None);
                for (int c = 0; c < carts.Length; c++)
                {
                    var cart = carts[c];
                    if (cart == null) continue;
                    // A value that is not an IList makes that cart contribute nothing.
                    var list = _inCartObjectsField.GetValue(cart) as IList;
                    if (list == null) continue;

                    for (int i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        if (item == null) continue;

                        if (_cartObjectPgoField == null)
                            _cartObjectPgoField = item.GetType().GetField("physGrabObject",
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                        // If the entry type has no such field, every entry is skipped.
                        var pgo = _cartObjectPgoField != null ? _cartObjectPgoField.GetValue(item) as PhysGrabObject : null;
                        if (pgo == null) continue;

                        // The physics object may sit on a child of the valuable, so the parent
                        // chain is searched when the object itself has none.
                        var valuable = pgo.GetComponent<ValuableObject>();
                        if (valuable == null) valuable = pgo.GetComponentInParent<ValuableObject>();
                        if (valuable == null) continue;

                        // Stores the id of the ValuableObject's own game object, the same id Scan
                        // computes for each valuable.
                        ids.Add(valuable.gameObject.GetInstanceID());
                    }
                }
            }
            catch (Exception e) { Verbose("读取推车内容失败：" + e.Message); }
        }

        /// <summary>
        /// Maps a size category to its configured factor; any category outside these seven falls
        /// back to 0.5.
        /// </summary>
        private static float FactorFor(ValuableVolume.Type t)
        {
            switch (t)
            {
                case ValuableVolume.Type.Tiny: return _fTiny.Value;
                case ValuableVolume.Type.Small: return _fSmall.Value;
                case ValuableVolume.Type.Medium: return _fMedium.Value;
                case ValuableVolume.Type.Big: return _fBig.Value;
                case ValuableVolume.Type.Wide: return _fWide.Value;
                case ValuableVolume.Type.Tall: return _fTall.Value;
                case ValuableVolume.Type.VeryTall: return _fVeryTall.Value;
                default: return 0.5f;
            }
        }

        private static void Scan()
        {
            var all = UnityEngine.Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None);
            if (all == null || all.Length == 0) return;

            var inCartIds = new HashSet<int>();
            // The set stays empty when cart shrinking is off, so no valuable counts as listed in a
            // cart.
            if (_cartEnabled.Value) CollectInCartIds(inCartIds);

            // 推车范围（按整个推车碰撞盒）
            var cartBounds = new List<Bounds>();
            if (_cartEnabled.Value)
            {
                var carts = UnityEngine.Object.FindObjectsByType<PhysGrabCart>(FindObjectsSortMode.None);
                if (carts != null)
                    for (int i = 0; i < carts.Length; i++)
                    {
                        var cart = carts[i];
                        if (cart == null) continue;
                        // Only the first collider found in the cart's hierarchy defines its
                        // bounds.
                        var col = cart.GetComponentInChildren<Collider>();
                        if (col == null) continue;
                        var b = col.bounds;
                        b.Expand(CartPadding);
                        cartBounds.Add(b);
                    }
            }

            // Each extraction point is tested as a sphere of ExtractionRadius around its transform
            // position.
            var extractions = new List<Vector3>();
            if (_extractionEnabled.Value)
            {
                var pts = UnityEngine.Object.FindObjectsByType<ExtractionPoint>(FindObjectsSortMode.None);
                if (pts != null)
                    for (int i = 0; i < pts.Length; i++)
                        if (pts[i] != null) extractions.Add(pts[i].transform.position);
            }

            for (int v = 0; v < all.Length; v++)
            {
                var valuable = all[v];
                if (valuable == null) continue;

                var go = valuable.gameObject;
                int id = go.GetInstanceID();

                bool inCart = inCartIds.Contains(id);
                // A valuable that no cart lists still counts as in a cart when its pivot lies
                // inside a cart's bounds.
                if (!inCart)
                {
                    var p = valuable.transform.position;
                    for (int i = 0; i < cartBounds.Count; i++)
                        if (cartBounds[i].Contains(p)) { inCart = true; break; }
                }

                bool atExtraction = false;
                if (extractions.Count > 0)
                {
                    var p = valuable.transform.position;
                    for (int i = 0; i < extractions.Count; i++)
                        if (Vector3.Distance(p, extractions[i]) <= ExtractionRadius) { atExtraction = true; break; }
                }

                // 目标缩放值：按体型倍率，推车内再额外缩小
                float factor = FactorFor(valuable.volumeType);
                // Worked example: Medium 0.5 × 0.7 = 0.35; VeryTall 0.3 × 0.7 = 0.21; the lowest
                // allowed setting 0.1 gives 0.07, still above the clamp floor of 0.05.
                if (inCart) factor *= CartExtraShrink;
                factor = Mathf.Clamp(factor, 0.05f, 1f);

                // A factor of 0.99 or more means no shrink: a Tiny item set to 1.0 stays full size
                // at an extraction point, but in a cart becomes 0.7 and is shrunk.
                bool wantScaled = (inCart || atExtraction) && factor < 0.99f;

                bool isScaled = ScalerCore.ScaleManager.IsScaled(go);
                // An object scaled by something else is neither shrunk nor restored here, because
                // ApplyIfNotScaled is skipped and the restore branch needs ours.
                bool ours = _ours.Contains(id);

                if (wantScaled)
                {
                    // An already scaled object is not rescaled, so it keeps its first factor; one
                    // shrunk at extraction and then put in a cart stays at the extraction factor
                    // until restored.
                    if (!isScaled)
                    {
                        var opts = ScaleOptions.Default;
                        opts.Factor = factor;
                        opts.Duration = 0f;                    // 立即生效，无过渡动画
                        // The id is recorded only when ScalerCore reports that it applied the
                        // scale.
                        if (ScalerCore.ScaleManager.ApplyIfNotScaled(go, opts))
                        {
                            _ours.Add(id);
                            if (_verbose.Value)
                                LogInfo("[缩小] " + valuable.name + " 体型=" + valuable.volumeType + " → x" + factor +
                                        (inCart ? "（推车）" : "") + (atExtraction ? "（提取点）" : ""));
                        }
                    }
                }
                else if (isScaled && ours)
                {
                    // 只恢复「我们自己缩小过的」，不碰其它模组缩小的
                    ScalerCore.ScaleManager.Restore(go);
                    // Dropping the id lets a later scan shrink the object again with a freshly
                    // computed factor.
                    _ours.Remove(id);
                    if (_verbose.Value) LogInfo("[恢复] " + valuable.name);
                }
            }
        }

        /// <summary>
        /// Instance ids of valuables this plugin has scaled, shared across scans; ids are removed
        /// only on restore.
        /// </summary>
        private static readonly HashSet<int> _ours = new HashSet<int>();
    }
}
