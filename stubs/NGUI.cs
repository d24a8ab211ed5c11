// Plain stand-in for the NGUI widgets: only the fields that the game's scripts use.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public string value = string.Empty;
}

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
}

public class UISlider : MonoBehaviour
{
    public float value;
}
