// 替身：R.E.P.O. 游戏自身的类，只含 Plugin.cs 用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class ValuableVolume
{
    public enum Type { Tiny, Small, Medium, Big, Wide, Tall, VeryTall }
}

public class ValuableObject : MonoBehaviour
{
    public ValuableVolume.Type volumeType;
}

public class PhysGrabObject : MonoBehaviour { }

public class PhysGrabCart : MonoBehaviour { }

public class PhysGrabInCart : MonoBehaviour
{
    public class CartObject { public PhysGrabObject physGrabObject; }
    public List<CartObject> inCartObjects = new List<CartObject>();
}

public class ExtractionPoint : MonoBehaviour { }
