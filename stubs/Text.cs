// Stand-in for TextMesh Pro's TextMeshProUGUI, written for this project.
namespace TMPro
{
    public partial class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
