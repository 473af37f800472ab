// Stand-in for TextMeshPro (TMPro): a text label, shown by nothing.
namespace TMPro;

public class TextMeshProUGUI : UnityEngine.Component
{
    public string text = "";
}
