// 示例宿主：代替 BepInEx 与 R.E.P.O. 的部分——搭一个小场景，像 BepInEx 那样加载插件，再跑几帧。
// 设置读自当前目录下的 BepInEx/config/brametia.ShrinkHaulSimple.cfg（首次运行时写出）。
using UnityEngine;

// Creates a named GameObject at a position and returns the one component added; the stub's
// AddComponent runs that component's Awake before returning.
T Add<T>(string name, Vector3 position) where T : Component, new()
{
    var go = new GameObject(name);
    go.transform.position = position;
    return go.AddComponent<T>();
}

ValuableObject Valuable(string name, ValuableVolume.Type type, Vector3 position)
{
    var v = Add<ValuableObject>(name, position);
    v.volumeType = type;
    v.gameObject.AddComponent<PhysGrabObject>();
    return v;
}

// 推车：碰撞盒 2×1×3；一件列在 inCartObjects 里（堆出车沿之上），一件只在碰撞盒内
var cart = Add<PhysGrabCart>("推车", new Vector3(0f, 0f, 0f));
// In the stub, bounds extents are half this size: 1, 0.5 and 1.5 around the cart's position.
cart.gameObject.AddComponent<Collider>().size = new Vector3(2f, 1f, 3f);
var inCart = cart.gameObject.AddComponent<PhysGrabInCart>();
// Height 1.2 exceeds the box's 0.5 half-height, so only the inCartObjects entry can count it as in
// the cart.
var listed = Valuable("花瓶", ValuableVolume.Type.Medium, new Vector3(0f, 1.2f, 0f));
inCart.inCartObjects.Add(new PhysGrabInCart.CartObject { physGrabObject = listed.GetComponent<PhysGrabObject>() });
// Offsets 0.5 and 1 fall within the extents 1 and 1.5, so this one is inside the box.
var inBounds = Valuable("怀表", ValuableVolume.Type.Small, new Vector3(0.5f, 0f, 1f));

// 提取点，附近 2 米处一件；另有一件远离两者
Add<ExtractionPoint>("提取点", new Vector3(20f, 0f, 0f));
var atExtraction = Valuable("钢琴", ValuableVolume.Type.Big, new Vector3(22f, 0f, 0f));
var away = Valuable("落地钟", ValuableVolume.Type.Tall, new Vector3(-20f, 0f, 0f));
var all = new[] { listed, inBounds, atExtraction, away };

// 如 BepInEx：挂上插件（Awake 读取或写出设置文件）
new GameObject("BepInEx_Manager").AddComponent<ShrinkHaulSimple.Plugin>();

void RunAndPrint(string title)
{
    // Four frames of 0.25 s advance unscaledTime by one second and send Update to the plugin and
    // every other MonoBehaviour.
    for (int i = 0; i < 4; i++) PlayerLoop.RunFrame(0.25f);
    System.Console.WriteLine(title);
    foreach (var v in all) System.Console.WriteLine($"  {v.name} 体型={v.volumeType} 缩放={v.transform.localScale}");
}

RunAndPrint("== 放入推车 / 提取点之后 ==");

inCart.inCartObjects.Clear();
// (0, 0, 10) is 10 m from the cart on z, past its 1.5 extent, and about 22.4 m from the extraction
// point (√(400+100)).
listed.transform.position = inBounds.transform.position = atExtraction.transform.position = new Vector3(0f, 0f, 10f);
RunAndPrint("== 移出之后（已还原）==");
