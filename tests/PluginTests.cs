/*
 * Drives the plugin through the stubs: every test loads a plugin component, most then place carts,
 * extraction points and valuables and check the x scale after single 0.25-second frames. Expected
 * numbers come from the per-size factors the default config lists (Big 0.4, Medium 0.5) combined
 * with whatever a test changes. Settings are changed live by calling Config.Bind again, which in
 * the stub returns the entry already bound. The constructor resets the config file and the static
 * Photon flags before each test.
 */
using System;
using System.IO;
using System.Linq;
using Photon.Pun;
using ScalerCore;
using ShrinkHaulSimple;
using UnityEngine;
using Xunit;

// 插件的状态是静态的：测试都在这一个类里（依次运行），每个测试的物体放在各自的 x 区段
public class PluginTests
{
    /// <summary>
    /// Must match the path the stub BaseUnityPlugin builds from the plugin's GUID, relative to the
    /// working directory.
    /// </summary>
    private static readonly string CfgPath = Path.Combine("BepInEx", "config", "brametia.ShrinkHaulSimple.cfg");

    /// <summary>
    /// xUnit creates a new instance per test, so this runs before each one; with the file gone,
    /// Load writes the defaults unless a test writes its own file first.
    /// </summary>
    public PluginTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
        File.Delete(CfgPath);
        PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = false;
    }

    private static Plugin Load() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    private static T Add<T>(float x, float z = 0f) where T : Component, new()
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = new Vector3(x, 0f, z);
        return go.AddComponent<T>();
    }

    private static ValuableObject Valuable(ValuableVolume.Type type, float x, float z = 0f)
    {
        var v = Add<ValuableObject>(x, z);
        v.volumeType = type;
        v.gameObject.AddComponent<PhysGrabObject>();
        return v;
    }

    private static PhysGrabInCart Cart(float x)
    {
        var cart = Add<PhysGrabCart>(x);
        cart.gameObject.AddComponent<Collider>().size = new Vector3(2f, 1f, 3f);
        return cart.gameObject.AddComponent<PhysGrabInCart>();
    }

    /// <summary>
    /// Each call runs one frame, so the assertions themselves advance the plugin; reading x
    /// suffices because the ScaleManager stub multiplies all three axes by one factor.
    /// </summary>
    private static float Scale(ValuableObject v)
    {
        PlayerLoop.RunFrame(0.25f);
        return v.transform.localScale.x;
    }

    [Fact]
    public void Load_BindsElevenDefaultsAndLogs()
    {
        var stdout = Console.Out;
        var log = new StringWriter();
        // The stub logger writes to Console, so output is captured only around Load.
        Console.SetOut(log);
        Load();
        Console.SetOut(stdout);

        Assert.Contains("缩物搬运 v0.1.1 已加载（依赖 ScalerCore）。", log.ToString());
        // Key lines are those with " = " not starting with '#'; the stub writes descriptions as
        // "## ..." lines, and key lines appear in bind order.
        Assert.Equal(new[] { "推车缩小 = True", "提取点缩小 = True", "微小 Tiny = 0.8", "小 Small = 0.7", "中 Medium = 0.5", "大 Big = 0.4",
                             "宽 Wide = 0.4", "高 Tall = 0.4", "超高 VeryTall = 0.3", "仅房主执行 = True", "详细日志 = False" },
                     File.ReadAllLines(CfgPath).Where(l => !l.StartsWith("#") && l.Contains(" = ")));
    }

    [Fact]
    public void Cart_ListedOrInsideBounds_ShrinksByTypeTimesCartFactor()
    {
        Load();
        var inCart = Cart(100f);
        var listed = Valuable(ValuableVolume.Type.Medium, 100f, 10f);   // 在推车碰撞盒外，只靠 inCartObjects
        inCart.inCartObjects.Add(new PhysGrabInCart.CartObject { physGrabObject = listed.GetComponent<PhysGrabObject>() });
        // Offsets 0.9 and 1.4 from the cart lie within the extents 1 and 1.5 of its 2×1×3 box.
        var inside = Valuable(ValuableVolume.Type.Big, 100.9f, 1.4f);

        // 0.35 = Medium 0.5 × 0.7 and 0.28 = Big 0.4 × 0.7, so the test expects a further factor
        // of 0.7 inside carts.
        Assert.Equal(0.35f, Scale(listed), 3);
        Assert.Equal(0.28f, Scale(inside), 3);
    }

    [Fact]
    public void Extraction_WithinRadius_ShrinksByType()
    {
        Load();
        Add<ExtractionPoint>(200f);
        var atEdge = Valuable(ValuableVolume.Type.Big, 202.5f);
        var beyond = Valuable(ValuableVolume.Type.Big, 200f, 3f);

        // Distance 2.5 shrinks while distance 3 does not, pinning the trigger radius between the
        // two.
        Assert.Equal(0.4f, Scale(atEdge), 3);
        Assert.Equal(1f, Scale(beyond));
    }

    [Fact]
    public void Restore_OnlyWhatThePluginShrank()
    {
        Load();
        Add<ExtractionPoint>(300f);
        var ours = Valuable(ValuableVolume.Type.Big, 301f);
        // Starting at 2 shows that restoring returns the original scale, not 1: 2 × 0.4 gives the
        // expected 0.8.
        ours.transform.localScale = new Vector3(2f, 2f, 2f);
        var others = Valuable(ValuableVolume.Type.Big, 301f);
        // Registered with ScaleManager before any frame runs, so it is already scaled when the
        // plugin first sees it.
        ScaleManager.ApplyIfNotScaled(others.gameObject, new ScaleOptions { Factor = 0.5f });
        Assert.Equal(0.8f, Scale(ours), 3);

        // Both end up 50 m from the point; ours goes back to 2 while others keeps the 0.5 it was
        // given.
        ours.transform.position = others.transform.position = new Vector3(300f, 0f, 50f);
        Assert.Equal(2f, Scale(ours));
        Assert.Equal(0.5f, Scale(others));
    }

    [Fact]
    public void Settings_SwitchOffTriggers_FactorOne_AndCfgValues()
    {
        // Only Big is written, so other keys keep their defaults.
        File.WriteAllText(CfgPath, "[体型倍率]\n大 Big = 0.6\n");
        var plugin = Load();
        Add<ExtractionPoint>(400f);
        Assert.Equal(0.6f, Scale(Valuable(ValuableVolume.Type.Big, 401f)), 3);

        // The default passed here is ignored because the entry already exists; setting Value
        // changes the plugin's live setting.
        plugin.Config.Bind("触发范围", "推车缩小", true).Value = false;
        plugin.Config.Bind("触发范围", "提取点缩小", true).Value = false;
        var inCart = Cart(450f);
        var listed = Valuable(ValuableVolume.Type.Big, 450f);
        inCart.inCartObjects.Add(new PhysGrabInCart.CartObject { physGrabObject = listed.GetComponent<PhysGrabObject>() });
        var atExtraction = Valuable(ValuableVolume.Type.Big, 401f);
        Assert.Equal(1f, Scale(listed));
        Assert.Equal(1f, Scale(atExtraction));

        plugin.Config.Bind("触发范围", "提取点缩小", true).Value = true;
        plugin.Config.Bind("体型倍率", "大 Big", 0.4f).Value = 1f;
        // With factor 1 the object stays at 1 and ScaleManager holds no record of it.
        Assert.Equal(1f, Scale(atExtraction));
        Assert.False(ScaleManager.IsScaled(atExtraction.gameObject));
    }

    [Fact]
    public void HostOnly_InRoomNotMaster_ScalesNothing()
    {
        var plugin = Load();
        Add<ExtractionPoint>(500f);
        var first = Valuable(ValuableVolume.Type.Big, 501f);
        PhotonNetwork.InRoom = true;
        // Host-only defaults to True, so a non-master client in a room leaves the object at 1.
        Assert.Equal(1f, Scale(first));

        PhotonNetwork.IsMasterClient = true;
        Assert.Equal(0.4f, Scale(first), 3);

        PhotonNetwork.IsMasterClient = false;
        plugin.Config.Bind("通用", "仅房主执行", true).Value = false;
        // A fresh valuable is used because first already sits at 0.4.
        Assert.Equal(0.4f, Scale(Valuable(ValuableVolume.Type.Big, 501f)), 3);
    }
}
