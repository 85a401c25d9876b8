// Stand-in for TextMesh Pro's UI text (TMPro): holds the text and nothing else.
using UnityEngine;

namespace TMPro
{
  public class TextMeshProUGUI : Component
  {
    public string text = "";
  }
}
